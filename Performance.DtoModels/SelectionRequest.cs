/*
 * Asks for the report selections of one group by its id.
 */
namespace Performance.DtoModels
{
    public class SelectionRequest
    {
        public int GroupId { get; set; }
    }
}
