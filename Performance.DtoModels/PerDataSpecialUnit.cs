/*
 * Holds one special-unit row as an IPerData entry: unit, department, quantitative indicator and
 * its value, quantity, number and adjustment amounts.
 */
namespace Performance.DtoModels
{
    public class PerDataSpecialUnit : IPerData
    {
        public string AccountingUnit { get; set; }
        public decimal? Adjust { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// Efficiency, Management and Scale are non-nullable and read 0 when unset, while the other
        /// amounts stay null.
        /// </summary>
        public decimal Efficiency { get; set; }
        public decimal Management { get; set; }
        public decimal? Number { get; set; }
        public decimal? OtherPerfor { get; set; }
        public decimal? Punishment { get; set; }
        public string QuantitativeIndicators { get; set; }
        public decimal? QuantitativeIndicatorsValue { get; set; }
        public decimal? Quantity { get; set; }
        public int RowNumber { get; set; }
        public decimal Scale { get; set; }
        public decimal? ScoringAverage { get; set; }
    }
}
