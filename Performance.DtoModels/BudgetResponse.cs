/*
 * Budget figures for one hospital, year and Type, keyed by Id. All amounts are decimal?, so a
 * missing figure stays null rather than being read as 0. Only Id, HospitalId, Type and Year are
 * non-nullable, and the class performs no calculation of its own.
 */
namespace Performance.DtoModels
{
    public class BudgetResponse
    {
        public decimal? AmortOfIntangibleAssets { get; set; }
        public decimal? AmountOfStaff { get; set; }
        public decimal? Amplification { get; set; }
        public decimal? BalanceOfPayments { get; set; }
        public decimal? DepreOfFixedAssets { get; set; }
        public decimal? FiscalSubsidies { get; set; }
        public int HospitalId { get; set; }
        public decimal? HospitalRevenue { get; set; }
        public int Id { get; set; }
        public decimal? IncrementCapitaRatio { get; set; }
        public decimal? MaterialIncome { get; set; }
        public decimal? MaterialIncomeBudget { get; set; }
        public decimal? MedicalRisk { get; set; }
        public decimal? MeritPayIncrement { get; set; }
        public decimal? OtherExpenses { get; set; }
        public decimal? StaffSpendingBonus { get; set; }
        public decimal? StaffSpendingFixed { get; set; }
        public decimal? TheCostInTotal { get; set; }
        public decimal? TheDrugIncome { get; set; }
        public decimal? TheDrugIncomeBudget { get; set; }
        public decimal? TheIncrementCapita { get; set; }
        public decimal? ThePerCapitaMerit { get; set; }
        public decimal? TheTotalHospitalBalance { get; set; }
        public decimal? TotalLaborCost { get; set; }
        public decimal? TotalMeritPay { get; set; }
        /// <summary>
        /// A plain int with no range check here, so any value is accepted, including 0 when
        /// omitted.
        /// </summary>
        public int Type { get; set; }
        public int Year { get; set; }
    }
}
