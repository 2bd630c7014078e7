/*
 * Holds one cell of second-allocation data: row, type name, value, total and factor flags, factor
 * value, annotation, remark and a sign id.
 */
namespace Performance.DtoModels
{
    /// <summary>
    /// 二次分配数据
    /// </summary>
    public class PerAgainData
    {
        public PerAgainData()
        {
        }

        /// <summary>
        /// Copies every argument into the matching property; the parameterless constructor instead
        /// leaves RowNumber null, the flags 0 and the strings null.
        /// </summary>
        public PerAgainData(int rowNumber, string typeName, decimal? cellValue, int isTotal, int isFactor, decimal? factorValue, string annotation, string remark, string signID)
        {
            RowNumber = rowNumber;
            TypeName = typeName;
            CellValue = cellValue;
            IsTotal = isTotal;
            IsFactor = isFactor;
            FactorValue = factorValue;
            Annotation = annotation;
            Remark = remark;
            SignID = signID;
        }

        /// <summary>
        /// RowNumber is nullable here, unlike the int RowNumber on PerAgainEmployee.
        /// </summary>
        public int? RowNumber { get; set; }
        public string TypeName { get; set; }
        public decimal? CellValue { get; set; }
        public int IsTotal { get; set; }
        public int IsFactor { get; set; }
        public decimal? FactorValue { get; set; }
        public string Annotation { get; set; }
        public string Remark { get; set; }
        public string SignID { get; set; }
    }
}
