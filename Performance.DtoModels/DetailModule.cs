/*
 * One item with a cell value, a factor and an item value, each nullable.
 */
namespace Performance.DtoModels
{
    public class DetailModule
    {
        public decimal? CellValue { get; set; }
        public decimal? Factor { get; set; }
        public string ItemName { get; set; }
        public decimal? ItemValue { get; set; }
    }
}
