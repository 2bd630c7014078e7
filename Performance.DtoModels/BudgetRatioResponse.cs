/*
 * Ratio figures for one hospital and year. Every ratio is decimal?, so a figure with no value is
 * null rather than 0, while HospitalId and Year are plain ints that default to 0.
 */
namespace Performance.DtoModels
{
    public class BudgetRatioResponse
    {
        public decimal? DepreOfFixedAssetsRatio { get; set; }
        public int HospitalId { get; set; }
        public decimal? MaterialCostsRatio { get; set; }
        public decimal? MedicinePropRatio { get; set; }
        public decimal? NewPerformanceRatio { get; set; }
        public decimal? NoPerformanceExpenditureRatio { get; set; }
        public decimal? OtherExpensesRatio { get; set; }
        public decimal? PersonExpendRatio { get; set; }
        public decimal? TheCostCombinedRatio { get; set; }
        public decimal? TheCostInTotalRatio { get; set; }
        public decimal? TotalMedicineRatio { get; set; }
        public int Year { get; set; }
    }
}
