/*
 * Holds one employee row of a second-allocation sheet: name, job title, attendance with job and
 * year factors, allowance, award, night shift, alone performance, and the GiveFee and RealGiveFee
 * amounts. The row is keyed by a non-nullable int row number.
 */
namespace Performance.DtoModels
{
    public class PerAgainEmployee
    {
        public decimal? Allowance { get; set; }
        public decimal? AlonePerfor { get; set; }
        public decimal? Attendance { get; set; }
        public decimal? Award { get; set; }
        public decimal? GiveFee { get; set; }
        public decimal? JobAttendanceFactor { get; set; }
        public decimal? JobAttendancePerfor { get; set; }
        public decimal? JobFactor { get; set; }
        public string JobTitle { get; set; }
        public string Name { get; set; }
        public decimal? NightShift { get; set; }
        public decimal? RealGiveFee { get; set; }
        public int RowNumber { get; set; }
        public decimal? YearAttendanceFactor { get; set; }
        public decimal? YearFactor { get; set; }
    }
}
