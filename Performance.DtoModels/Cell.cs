/*
 * Carries a value with its column index, merge spans, total and edit flags, and a formula string.
 */
namespace Performance.DtoModels
{
    /// <summary>
    /// 导出表格单元格
    /// </summary>
    public class Cell
    {
        /// <summary>
        /// The only constructor takes all seven values, so every Cell starts fully set. Its
        /// properties stay writable afterwards.
        /// </summary>
        public Cell(int pointCell, object cellValue, int mergeRow, int mergeCell, bool isTotal, bool canEdit, string formula)
        {
            PointCell = pointCell;
            CellValue = cellValue;
            MergeRow = mergeRow;
            MergeCell = mergeCell;
            IsTotal = isTotal;
            CanEdit = canEdit;
            Formula = formula;
        }

        public int PointCell { get; set; }
        public object CellValue { get; set; }
        public int MergeRow { get; set; }
        public int MergeCell { get; set; }
        public bool IsTotal { get; set; }
        public bool CanEdit { get; set; }
        public string Formula { get; set; }
    }
}
