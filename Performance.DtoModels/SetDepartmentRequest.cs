/*
 * Carries only a hospital ID as the request payload.
 */
namespace Performance.DtoModels
{
    public class SetDepartmentRequest
    {
        public int HospitalID { get; set; }
    }
}
