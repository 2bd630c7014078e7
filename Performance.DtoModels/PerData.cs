/*
 * Holds one value cell of a sheet as an IPerData row: accounting unit, department, unit type, type
 * name and row, with value, factor, total flag, compute rule, PointCell and sign id.
 */
namespace Performance.DtoModels
{
    public class PerData : IPerData
    {
        public string AccountingUnit { get; set; }
        public string Annotation { get; set; }
        public decimal? CellValue { get; set; }
        public int ComputRule { get; set; }
        public string Department { get; set; }
        public decimal? FactorValue { get; set; }
        /// <summary>
        /// IsFactor is a bool here, while PerAgainData keeps IsFactor as an int.
        /// </summary>
        public bool IsFactor { get; set; }
        public int IsTotal { get; set; }
        public int PointCell { get; set; }
        public string Remark { get; set; }
        public int RowNumber { get; set; }
        public string SignID { get; set; }
        public string TypeName { get; set; }
        public string UnitType { get; set; }
    }
}
