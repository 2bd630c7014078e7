/*
 * Pairs an integer id with a string value for guarantee source lists.
 */
namespace Performance.DtoModels
{
    public class GuaranItems
    {
        public int GId { get; set; }
        public string GValue { get; set; }
    }
}
