namespace Performance.DtoModels
{
    public class ResComputeResponse
    {
        public string AccountingUnit { get; set; }
        public string WorkTime { get; set; }
    }
}
