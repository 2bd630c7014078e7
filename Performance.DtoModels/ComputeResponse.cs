/*
 * Per-person output: unit, name, job number and title, a RealGiveFee that may be null, and a
 * Source string.
 */
namespace Performance.DtoModels
{
    public class ComputeResponse
    {
        public string AccountingUnit { get; set; }
        public string EmployeeName { get; set; }
        public string JobNumber { get; set; }
        public string JobTitle { get; set; }
        public decimal? RealGiveFee { get; set; }
        public string Source { get; set; }
    }
}
