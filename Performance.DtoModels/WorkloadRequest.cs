/*
 * Carries an item name with department, unit type and ID, plus nullable factor, hospital ID and
 * sort values that may be left unset.
 */
namespace Performance.DtoModels
{
    public class WorkloadRequest
    {
        public string Department { get; set; }
        public decimal? FactorValue { get; set; }
        public int? HospitalId { get; set; }
        public int Id { get; set; }
        public string ItemName { get; set; }
        public decimal? Sort { get; set; }
        public string UnitType { get; set; }
    }
}
