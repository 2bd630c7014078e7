/*
 * Same fields as DirectorResponse: optional AllotID and Value, plus ID, department, job title and
 * type name.
 */
namespace Performance.DtoModels
{
    public class DirectorRequest
    {
        public int? AllotID { get; set; }
        public string Department { get; set; }
        public int ID { get; set; }
        public string JobTitle { get; set; }
        public string TypeName { get; set; }
        public decimal? Value { get; set; }
    }
}
