/*
 * Maps a row of ag_employee: one Name per RowNumber under an AllotID and AgainAllotID, with factor
 * columns such as JobFactor and YearFactor and amount columns such as GiveFee and RealGiveFee.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_employee")]
    public class ag_employee
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public int? AgainAllotID { get; set; }
        public int? RowNumber { get; set; }
        public string Name { get; set; }
        public string JobTitle { get; set; }
        public decimal? JobFactor { get; set; }
        public decimal? Attendance { get; set; }
        public decimal? YearFactor { get; set; }
        public decimal? Award { get; set; }
        public decimal? Allowance { get; set; }
        public decimal? AlonePerfor { get; set; }
        public decimal? NightShift { get; set; }
        public decimal? JobAttendanceFactor { get; set; }
        public decimal? YearAttendanceFactor { get; set; }
        public decimal? JobAttendancePerfor { get; set; }
        public decimal? GiveFee { get; set; }
        public decimal? RealGiveFee { get; set; }
    }
}
