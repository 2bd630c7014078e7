/*
 * Turns an income-ledger sheet into per-cell PerData records for three unit groups. The Point
 * layout puts the header on row 5 and data from row 6. Columns 0 and 1 name the doctor and nursing
 * units, column 2 holds the department, and every other header column is an income item. ReadData
 * first emits records for each non-zero income cell, one for the doctor group and one for the
 * nursing group. It then appends one medical-technology record per income column named in row 4,
 * valued from the records already gathered. Factor values come from rows 1 to 3 of the same
 * column, one row per group.
 */
using NPOI.SS.UserModel;
using Performance.DtoModels;
using Performance.Infrastructure;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Performance.Services
{
    /// <summary>
    /// 账目收入表读取信息
    /// </summary>
    public class PerSheetDataReadBillIncome : IPerSheetDataRead, IAutoInjection
    {
        /// <summary>
        /// 模版配置数据
        /// </summary>
        public PerSheetPoint Point
        {
            get
            {
                // A new layout object is built on each access, so ReadData's repeated reads of
                // Point all see the same fixed values.
                return new PerSheetPoint()
                {
                    HeaderFirstRowNum = 5,
                    HeaderLastRowNum = 5,
                    HeaderFirstCellNum = 0,
                    DataFirstRowNum = 6,
                    AccountingUnit = new List<AccountingUnit>()
                    {
                        new AccountingUnit()
                        {
                            // The medical-technology group has no unit-name column; -1 is safe
                            // only because ReadData skips this entry in the row loop and never
                            // calls GetCell with it.
                            AccountingUnitCellNum = -1,
                            UnitType ="医技组",
                            DeptCellNum=2,
                            FactorRow=3
                        },
                        new AccountingUnit()
                        {
                           AccountingUnitCellNum=0,
                           UnitType="医生组",
                           DeptCellNum=2,
                           FactorRow=2
                        },
                        new AccountingUnit()
                        {
                            AccountingUnitCellNum=1,
                           UnitType="护理组",
                           DeptCellNum=2,
                           FactorRow=1
                        }
                    }
                };
            }
        }

        /// <summary>
        /// 读取页的数据
        /// </summary>
        /// <param name="sheet">页签</param>
        /// <param name="perHeader">表头对象集合</param>
        /// <returns></returns>
        public List<IPerData> ReadData(ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> Result = new List<IPerData>();
            //1.读取数据
            foreach (var item in Point.AccountingUnit)
            {
                // Medical-technology values are not read row by row; they are derived after this
                // loop from the doctor and nursing records.
                if (item.UnitType == "医技组")
                    continue;

                // Keeps only income columns by dropping any header whose column is a unit-name
                // column (0, 1) or the department column (2), then orders them left to right.
                var ActHeader = perHeader.Where(t =>
                {
                    return !Point.AccountingUnit.Select(p => p.AccountingUnitCellNum).Contains(t.PointCell) &&
                    !Point.AccountingUnit.Select(p => p.DeptCellNum).Contains(t.PointCell);
                }).OrderBy((t) =>
                {
                    return t.PointCell;
                });

                var startRow = Point.DataFirstRowNum.Value;
                // LastRowNum is the zero-based index of the last row, so adding 1 makes the loop
                // include that row.
                var endRow = sheet.LastRowNum + 1;
                for (int r = startRow; r < endRow; r++)
                {
                    //循环每一行
                    var Row = sheet.GetRow(r);
                    if (Row == null)
                        continue;

                    for (int h = 0; h < ActHeader.Count(); h++)
                    {
                        var Header = ActHeader.ElementAt(h);
                        var cellValue = NopiSevice.GetCellValue(Row.GetCell(Header.PointCell));
                        // Empty or zero cells yield no record, so the result holds only non-zero
                        // income items.
                        if (cellValue == null || cellValue == 0)
                        {
                            continue;
                        }

                        // The same income cell is recorded once per group: the unit name comes
                        // from column 0 for doctors or column 1 for nursing, and the factor comes
                        // from row 2 or row 1 of the income column.
                        var data = new PerData()
                        {
                            RowNumber = r,
                            SignID = Header.SignID,
                            AccountingUnit = Row.GetCell(item.AccountingUnitCellNum.Value)?.StringCellValue,
                            Department = Row.GetCell(item.DeptCellNum.Value)?.StringCellValue,
                            TypeName = Header?.CellValue,
                            CellValue = cellValue,
                            Annotation = Row.GetCell(Header.PointCell)?.CellComment?.String?.String,
                            UnitType = item.UnitType,
                            FactorValue = sheet.GetRow(item.FactorRow.Value)?.GetCell(Header.PointCell)?.NumericCellValue.To<decimal?>(),
                            IsFactor = true,
                        };
                        Result.Add(data);
                    }

                }
            }

            //医技收入之和除以　2
            #region 医技
            {
                //；医技单位组
                var act = Point.AccountingUnit[0];
                // Synthetic medical-technology records get a row number one past the last data
                // row, since they have no source row of their own.
                int r = sheet.LastRowNum + 1;
                var Header = perHeader.Where(t =>
                {
                    return !Point.AccountingUnit.Select(p => p.AccountingUnitCellNum).Contains(t.PointCell) &&
                    !Point.AccountingUnit.Select(p => p.DeptCellNum).Contains(t.PointCell);
                }).OrderBy((t) =>
                {
                    return t.PointCell;
                });
                // Row 4, just above the header row, holds the medical-technology unit name for
                // each income column.
                var Value = sheet.GetRow(4);
                // Without row 4 only the doctor and nursing records are returned.
                if (Value == null)
                    return Result;
                for (int h = 0; h < Header.Count(); h++)
                {
                    var cell = Header.ElementAt(h);
                    var middle = Value.GetCell(cell.PointCell)?.StringCellValue;
                    // An income column with no name in row 4 gets no medical-technology record.
                    if (string.IsNullOrEmpty(middle))
                        continue;
                    // Each non-zero cell was recorded twice above, so halving the sum gives the
                    // column total. For example, cells of 100 and 50 make entries 100, 100, 50 and
                    // 50, which sum to 300; 300 / 2M gives 150.
                    var data = new PerData()
                    {
                        RowNumber = r,
                        SignID = cell.SignID,
                        AccountingUnit = middle,
                        Department = middle,
                        TypeName = cell?.CellValue,
                        CellValue = Result.Select(t => (PerData)t).Where(t => t.TypeName == cell.CellValue).Sum(t => t.CellValue) / 2M,
                        Annotation = Value.GetCell(cell.PointCell)?.CellComment?.String?.String,
                        UnitType = act.UnitType,
                        FactorValue = sheet.GetRow(act.FactorRow.Value)?.GetCell(cell.PointCell)?.ToString().To<decimal?>(),
                        IsFactor = true,
                    };
                    Result.Add(data);
                }
            }
            #endregion

            return Result;
        }
    }
}
