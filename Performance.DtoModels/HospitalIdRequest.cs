/*
 * Wraps a nullable hospital id for requests that need only that key.
 */
namespace Performance.DtoModels
{
    public class HospitalIdRequest
    {
        public int? HospitalId { get; set; }
    }
}
