/*
 * Turns an income sheet into records, one for each non-zero data cell in each accounting group.
 * Point fixes the layout: the header row, the first data row, and three groups. The groups share
 * department column 3, take their accounting unit from columns 0, 1 and 2, and take their factor
 * from rows 3, 2 and 1. ReadData loops over groups, then rows, then data columns. As a result each
 * non-zero cell appears three times, once per unit type, each time with its own factor.
 */
using Performance.DtoModels;
using Performance.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class PerSheetDataReadIncome : IPerSheetDataRead, IAutoInjection
    {
        /// <summary>
        /// A new object is built on every access. Indexes are zero-based NPOI row and column
        /// numbers, so the header is the fifth row and data start on the sixth.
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
                // The filter does not depend on unit, so every group sees the same columns.
                // Headers on columns 0 to 3 are dropped and the rest are ordered left to right.
                // The query is lazy, so Count and ElementAt re-run it.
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

                // LastRowNum is the index of the last row, hence the +1 so that row is included.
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
                        // Example: with a header at column 5 and 120 in row 7, the 医生组 pass gives
                        // accounting unit from row 7 column 1, department from row 7 column 3, and
                        // factor from row 2 column 5. A missing factor row leaves FactorValue
                        // null.
                        PerData funcData = new PerData()
                        {
                            RowNumber = IntNumber,
                            SignID = itemData.SignID,
                            AccountingUnit = NopiSevice.GetCellStringValue(row.GetCell(unit.AccountingUnitCellNum.Value)),
                            Department = NopiSevice.GetCellStringValue(row.GetCell(unit.DeptCellNum.Value)),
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
