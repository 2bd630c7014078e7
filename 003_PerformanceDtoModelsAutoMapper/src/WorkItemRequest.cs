namespace Performance.DtoModels
{
    public class WorkItemRequest
    {
        public int ID { get; set; }
        public string Item { get; set; }
    }
}
