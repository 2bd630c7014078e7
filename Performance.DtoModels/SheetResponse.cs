/*
 * Carries a single sheet ID and nothing else.
 */
namespace Performance.DtoModels
{
    public class SheetResponse
    {
        public int SheetID { get; set; }
    }
}
