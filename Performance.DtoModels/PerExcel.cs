/*
 * Describes a workbook by file name, path, format and sheets.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class PerExcel
    {
        public string FileName { get; set; }
        public string Path { get; set; }
        public List<PerSheet> PerSheet { get; set; }
        /// <summary>
        /// An unset Version is 0, which matches neither Xlsx nor Xls.
        /// </summary>
        public ExcelVersion Version { get; set; }
    }
}
