/*
 * Carries an income entry keyed by ID, with batch, sheet-name keyword, unit name and a nullable
 * value.
 */
namespace Performance.DtoModels
{
    public class IncomeRequest
    {
        public int? AllotID { get; set; }
        public int ID { get; set; }
        public string SheetNameKeyword { get; set; }
        public string UnitName { get; set; }
        public decimal? Value { get; set; }
    }
}
