/*
 * Extends HeadItem with a row number and a string value.
 */
namespace Performance.DtoModels
{
    public class BodyItem : HeadItem
    {
        public int RowNumber { get; set; }
        public string Value { get; set; }
    }
}
