namespace Performance.DtoModels
{
    public class HospitalResponse
    {
        public int HasConfig { get; set; }
        public int HosID { get; set; }
    }
}
