/*
 * An ID with optional AllotID, Type and Value, plus department and type name strings.
 */
namespace Performance.DtoModels
{
    public class CofAgainRequest
    {
        public int? AllotID { get; set; }
        public string Department { get; set; }
        public int ID { get; set; }
        public int? Type { get; set; }
        public string TypeName { get; set; }
        public decimal? Value { get; set; }
    }
}
