/*
 * Carries hospital details to save; ID is a non-nullable int, so an omitted id arrives as 0, while
 * the flags and state stay nullable.
 */
namespace Performance.DtoModels
{
    public class HospitalRequest
    {
        public string AreaCode { get; set; }
        public string HosLevel { get; set; }
        public string HosName { get; set; }
        public string HosType { get; set; }
        public int ID { get; set; }
        public int? IsOpenDrugprop { get; set; }
        public string ShortName { get; set; }
        public int? States { get; set; }
    }
}
