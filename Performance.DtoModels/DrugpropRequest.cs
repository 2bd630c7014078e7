/*
 * Adds Charge and ChargeType strings to DrugpropResponse's fields. MinRange, MaxRange and Value
 * are optional decimals.
 */
namespace Performance.DtoModels
{
    public class DrugpropRequest
    {
        public int? AllotID { get; set; }
        public string Charge { get; set; }
        public string ChargeType { get; set; }
        public int ID { get; set; }
        public decimal? MaxRange { get; set; }
        public decimal? MinRange { get; set; }
        public decimal? Value { get; set; }
    }
}
