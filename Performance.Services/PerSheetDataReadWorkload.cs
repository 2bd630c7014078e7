/*
 * Reads a workload sheet with one accounting group: names in column 0, department in column 1,
 * headers on row index 1, factors on row index 2 and data from row index 3. ReadData emits a
 * PerData for every non-zero cell in any other column. It takes the factor from the same column of
 * row 2 and the unit type from the sheet name.
 */
using NPOI.SS.UserModel;
using Performance.DtoModels;
using Performance.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class PerSheetDataReadWorkload : IPerSheetDataRead, IAutoInjection
    {

        public PerSheetPoint Point => new PerSheetPoint()
        {
            HeaderFirstRowNum = 1,
            HeaderLastRowNum = 1,
            HeaderFirstCellNum = 0,
            DataFirstRowNum = 3,
            AccountingUnit = new List<AccountingUnit>()
            {
                new AccountingUnit()
                {
                    AccountingUnitCellNum=0,
                    DeptCellNum=1,
                    FactorRow=2
                }
            }
        };
        public List<IPerData> ReadData(NPOI.SS.UserModel.ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> perDataList = new List<IPerData>();

            AccountingUnit unit = this.Point.AccountingUnit.First();
            // Only columns 0 and 1 are excluded; the lazy query is re-evaluated on each Count and
            // ElementAt call.
            var dataHeader = perHeader
                .Where(t =>
                       !(t.PointCell == unit.AccountingUnitCellNum
                             || t.PointCell == unit.DeptCellNum))
                .OrderBy(t => t.PointCell);

            // Data rows run from index 3 up to LastRowNum inclusive, so the factor row is never
            // read as data.
            for (int IntNumber = this.Point.DataFirstRowNum.Value; IntNumber < sheet.LastRowNum + 1; IntNumber++)
            {
                var row = sheet.GetRow(IntNumber);
                if (row == null) continue;
                for (int i = 0; i < dataHeader.Count(); i++)
                {
                    var itemData = dataHeader.ElementAt(i);
                    var cellValue = NopiSevice.GetCellValue(row.GetCell(itemData.PointCell));
                    if (!cellValue.HasValue || cellValue.Value == 0)
                        continue;


                    // UnitType starts as the unit's value, which the layout leaves unset, so it
                    // stays null unless the sheet name sets it below.
                    PerData funcData = new PerData()
                    {
                        RowNumber = IntNumber,
                        SignID = itemData.SignID,
                        AccountingUnit = row.GetCell(unit.AccountingUnitCellNum.Value)?.StringCellValue,
                        Department = row.GetCell(unit.DeptCellNum.Value)?.StringCellValue,
                        TypeName = itemData?.CellValue,
                        CellValue = cellValue,
                        Annotation = row.GetCell(itemData.PointCell)?.CellComment?.String?.String,
                        UnitType = unit.UnitType,
                        FactorValue = sheet.GetRow(unit.FactorRow.Value)?.GetCell(itemData.PointCell)
                                                                       ?.NumericCellValue
                                                                       .To<decimal?>(),
                        IsFactor = true,
                    };
                    // 医生组 is tested first, so a sheet name containing both labels is treated as
                    // 医生组; a name with neither keeps UnitType null.
                    if (sheet.SheetName.Contains("医生组"))
                    {
                        funcData.UnitType = "医生组";
                    }
                    else if (sheet.SheetName.Contains("护理组"))
                    {
                        funcData.UnitType = "护理组";
                    }
                    perDataList.Add(funcData);
                }
            }

            return perDataList;
        }
    }
}
