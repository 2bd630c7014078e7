/*
 * Summarizes a department's second-allocation amounts: allot, job, workload and boss performance,
 * award, allowance, night shift, attendance, department total and average factor. All of them are
 * nullable decimals.
 */
namespace Performance.DtoModels
{
    public class PerAgainSituation
    {
        public decimal? AllotPerfor { get; set; }
        public decimal? Allowance { get; set; }
        public decimal? AlonePerfor { get; set; }
        public decimal? Attendance { get; set; }
        public decimal? Award { get; set; }
        public decimal? BossPerfor { get; set; }
        public decimal? DepartmentFactorAvg { get; set; }
        public decimal? DepartmentTotal { get; set; }
        public decimal? JobPerfor { get; set; }
        public decimal? NightShift { get; set; }
        public decimal? WorkloadPerfor { get; set; }
    }
}
