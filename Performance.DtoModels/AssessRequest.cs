/*
 * Pairs an AllotID with an AssessID, both 0 when omitted.
 */
namespace Performance.DtoModels
{
    public class AssessRequest
    {
        public int AllotID { get; set; }
        public int AssessID { get; set; }
    }
}
