/*
 * One data value held as text, identified by DataID.
 */
namespace Performance.DtoModels
{
    public class AssessRow
    {
        public int DataID { get; set; }
        public string DataValue { get; set; }
    }
}
