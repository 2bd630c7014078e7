/*
 * Reads an other-income sheet laid out as Point declares: header on row index 4, data from index
 * 5, and three groups. The groups share department column 3, take their accounting unit from
 * columns 0, 1 and 2, and take their factor from rows 3, 2 and 1. ReadData loops over groups, then
 * rows, then data columns, and emits one PerData for every non-zero cell in every group. Each such
 * cell therefore appears three times, with a different unit type and factor.
 */
using Performance.DtoModels;
using Performance.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class PerSheetDataReadOtherIncome : IPerSheetDataRead, IAutoInjection
    {

        /// <summary>
        /// A new object is built every time Point is read, including inside the header filter.
        /// </summary>
        public PerSheetPoint Point => new PerSheetPoint()
        {
            HeaderFirstRowNum = 4,
            HeaderLastRowNum = 4,
            HeaderFirstCellNum = 0,
            DataFirstRowNum = 5,
            AccountingUnit = new List<AccountingUnit>()
            {
                new AccountingUnit()
                {
                    AccountingUnitCellNum=0,
                    UnitType="医技组",
                    DeptCellNum=3,
                    FactorRow=3
                },
                new AccountingUnit()
                {
                    AccountingUnitCellNum=1,
                    UnitType="医生组",
                    DeptCellNum=3,
                    FactorRow=2
                },
                new AccountingUnit()
                {
                    AccountingUnitCellNum=2,
                    UnitType="护理组",
                    DeptCellNum=3,
                    FactorRow=1
                }
            }
        };
        public List<IPerData> ReadData(NPOI.SS.UserModel.ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> perDataList = new List<IPerData>();

            foreach (var unit in this.Point.AccountingUnit)
            {
                // Columns 0 to 3 are excluded because they hold unit and department names, not
                // amounts. The result is the same for each group and is re-evaluated on every
                // Count and ElementAt call.
                var dataHeader = perHeader
                    .Where(t =>
                           !(this.Point
                                 .AccountingUnit
                                 .Select(p => p.AccountingUnitCellNum)
                                 .Contains(t.PointCell))
                           && !(this.Point.AccountingUnit
                                  .Select(p => p.DeptCellNum)
                                  .Contains(t.PointCell)))
                    .OrderBy(t => t.PointCell);

                // Runs from DataFirstRowNum to LastRowNum inclusive; rows absent from the sheet
                // come back null and are skipped.
                for (int IntNumber = this.Point.DataFirstRowNum.Value; IntNumber < sheet.LastRowNum + 1; IntNumber++)
                {
                    var row = sheet.GetRow(IntNumber);
                    if (row == null) continue;
                    for (int i = 0; i < dataHeader.Count(); i++)
                    {
                        var itemData = dataHeader.ElementAt(i);
                        var cellValue = NopiSevice.GetCellValue(row.GetCell(itemData.PointCell));
                        // A cell whose value is absent or zero yields no record for any group.
                        if (!cellValue.HasValue || cellValue.Value == 0)
                            continue;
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
                        perDataList.Add(funcData);
                    }
                }
            }

            return perDataList;
        }
    }
}
