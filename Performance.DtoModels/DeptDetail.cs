/*
 * The name and non-nullable decimal value of one item.
 */
namespace Performance.DtoModels
{
    public class DeptDetail
    {
        public string ItemName { get; set; }
        public decimal ItemValue { get; set; }
    }
}
