/*
 * Read model with only non-nullable fields, so absent numbers come back as 0 and IsDown as false.
 */
namespace Performance.DtoModels
{
    public class AllotResponse
    {
        public int ID { get; set; }
        public int HospitalId { get; set; }
        public string ExtractPath { get; set; }
        public int HasConfig { get; set; }
        public bool IsDown { get; set; }
        public int Month { get; set; }
        public int States { get; set; }
        public int Year { get; set; }
    }
}
