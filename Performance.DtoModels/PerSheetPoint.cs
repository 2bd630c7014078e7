/*
 * Records where a sheet's header and data start, as nullable row and cell numbers, plus a list of
 * AccountingUnit entries.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class PerSheetPoint
    {
        public List<AccountingUnit> AccountingUnit { get; set; }
        public int? DataFirstRowNum { get; set; }
        public int? HeaderFirstCellNum { get; set; }
        public int? HeaderFirstRowNum { get; set; }
        public int? HeaderLastRowNum { get; set; }
    }
}
