namespace Performance.DtoModels
{
    public class AgainAllotResponse
    {
        public int? AllotID { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
    }
}
