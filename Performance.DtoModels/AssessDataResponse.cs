/*
 * A department row whose data is kept in one RowData string, with AssessID optional.
 */
namespace Performance.DtoModels
{
    public class AssessDataResponse
    {
        public int? AssessID { get; set; }
        public string Department { get; set; }
        public int ID { get; set; }
        public string RowData { get; set; }
    }
}
