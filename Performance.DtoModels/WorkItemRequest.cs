/*
 * Carries an item name with its ID and an optional allot ID.
 */
namespace Performance.DtoModels
{
    public class WorkItemRequest
    {
        public int? AllotID { get; set; }
        public int ID { get; set; }
        public string Item { get; set; }
    }
}
