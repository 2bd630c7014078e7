/*
 * Asks for the reports of a hospital, with an index flag and a source string.
 */
namespace Performance.DtoModels
{
    public class ReportRequest
    {
        public int HospitalId { get; set; }
        public int IsIndex { get; set; }
        public string Source { get; set; }
    }
}
