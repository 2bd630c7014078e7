/*
 * Selects a special entry for a hospital by nullable ids.
 */
namespace Performance.DtoModels
{
    public class ModSpecialRequest
    {
        public int? HospitalId { get; set; }
        public int? SpecialId { get; set; }
    }
}
