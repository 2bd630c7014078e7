/*
 * Holds one accounting-unit row of basic data as an IPerData entry, so it can sit in
 * PerSheet.PerData beside other row kinds. It covers headcounts, income, factors, minimum settings
 * and fee amounts.
 */
namespace Performance.DtoModels
{
    public class PerDataAccountBaisc : IPerData
    {
        public string AccountingUnit { get; set; }
        /// <summary>
        /// Counts, income and factors are non-nullable decimals, so a missing cell reads as 0.
        /// Averages, minimum values, totals, scale and real fee stay null when absent.
        /// </summary>
        public decimal AdjustFactor { get; set; }
        public decimal? Avg { get; set; }
        public decimal BasicFactor { get; set; }
        public string Department { get; set; }
        public decimal? Effic { get; set; }
        public decimal Extra { get; set; }
        public decimal? Grant { get; set; }
        public decimal Income { get; set; }
        public decimal ManagerNumber { get; set; }
        public decimal? MinimumFactor { get; set; }
        public decimal? MinimumFee { get; set; }
        /// <summary>
        /// MinimumReference is free text rather than a number.
        /// </summary>
        public string MinimumReference { get; set; }
        public decimal Number { get; set; }
        public decimal OtherPerfor1 { get; set; }
        public decimal OtherPerfor2 { get; set; }
        public decimal PerforFee { get; set; }
        public decimal? PerforTotal { get; set; }
        public decimal PermanentStaff { get; set; }
        public decimal? RealGiveFee { get; set; }
        public string Remark { get; set; }
        public int RowNumber { get; set; }
        public decimal? Scale { get; set; }
        public decimal ScoringAverage { get; set; }
        public decimal SlopeFactor { get; set; }
        public string UnitType { get; set; }
        public decimal WorkSlopeFactor { get; set; }
        public decimal WorkloadFee { get; set; }
    }
}
