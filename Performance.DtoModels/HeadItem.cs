/*
 * Describes one table column header by field id and name, with an optional factor value, sort key
 * and integer flags.
 */
namespace Performance.DtoModels
{
    public class HeadItem
    {
        public decimal? FactorValue { get; set; }
        public string FiledId { get; set; }
        public string FiledName { get; set; }
        public int? IsBring { get; set; }
        public decimal? Sort { get; set; }
        public int? SourceType { get; set; }
        public int? Type { get; set; }
    }
}
