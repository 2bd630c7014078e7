/*
 * Input checked by AllotRequestValidator. HospitalId is nullable so that a missing value can fail
 * NotNull.
 */
namespace Performance.DtoModels
{
    public class AllotRequest
    {
        public int? HospitalId { get; set; }
        public int ID { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
    }
}
