/*
 * Reads a sheet whose rows hold the accounting units of three groups side by side. It yields one
 * PerData record for each group, row and non-zero measure cell. Each pass of the outer loop reads
 * one group's unit column, the shared department column and that group's factor row. Header text
 * decides which pass reads a column, and a trailing remark column is copied onto the records of
 * its row.
 */
using System.Collections.Generic;
using NPOI.SS.UserModel;
using Performance.DtoModels;
using System.Linq;
using System;
using Performance.Infrastructure;

namespace Performance.Services
{
    /// <summary>
    /// 医护人员绩效工作量
    /// </summary>
    public class PerSheetDataReadExpend : IPerSheetDataRead, IAutoInjection
    {
        /// <summary>
        /// The header is row 4 and data starts at row 5. Columns 0, 1 and 2 hold each group's unit,
        /// column 3 holds the department, and rows 3, 2 and 1 hold each group's factors.
        /// </summary>
        public PerSheetPoint Point =>
            new PerSheetPoint
            {
                HeaderFirstRowNum = 4,
                HeaderLastRowNum = 4,
                HeaderFirstCellNum = 0,
                DataFirstRowNum = 5,
                AccountingUnit = new List<AccountingUnit>
                {
                    new AccountingUnit { AccountingUnitCellNum=0,UnitType="医技组",DeptCellNum=3 ,FactorRow=3},
                    new AccountingUnit { AccountingUnitCellNum=1,UnitType="医生组",DeptCellNum=3 ,FactorRow=2},
                    new AccountingUnit { AccountingUnitCellNum=2,UnitType="护理组",DeptCellNum=3 ,FactorRow=1}
                }
            };

        public List<IPerData> ReadData(ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> perDatas = new List<IPerData>();
            foreach (var u in Point.AccountingUnit)
            {
                // Leaves out columns 0 to 3. The result does not depend on u, so every pass sees
                // the same headers.
                var heads = perHeader.Where(t =>
                     !Point.AccountingUnit.Select(p => p.AccountingUnitCellNum).Contains(t.PointCell) &&
                      !Point.AccountingUnit.Select(p => p.DeptCellNum).Contains(t.PointCell))
                    .OrderBy(t => t.PointCell);
                for (int r = Point.DataFirstRowNum.Value; r < sheet.LastRowNum + 1; r++)
                {
                    var row = sheet.GetRow(r);
                    if (row is null) continue;
                    for (int i = 0; i < heads.Count(); i++)
                    {
                        var thead = heads.ElementAt(i);
                        // A header naming a group is read only in that group's pass, and a header
                        // naming none is read in all three. For example, "医生组工作量" at column 5 is
                        // read only in the 医生组 pass, with its factor from row 2, column 5.
                        if (!string.IsNullOrEmpty(thead?.CellValue) &&
                            Point.AccountingUnit.Any(t => thead.CellValue.Contains(t.UnitType)) &&
                            !thead.CellValue.Contains(u.UnitType)) continue;
                        // Remark columns are never read as measures.
                        if (!string.IsNullOrEmpty(thead?.CellValue) && thead.CellValue.Contains("备注")) continue;
                        var value = NopiSevice.GetCellValue(row.GetCell(thead.PointCell));
                        // Empty or zero cells produce no record.
                        if (!value.HasValue || value == 0) continue;
                        var perData = new PerData()
                        {
                            RowNumber = r,
                            SignID = thead.SignID,
                            AccountingUnit = row.GetCell(u.AccountingUnitCellNum.Value)?.StringCellValue,
                            Department = row.GetCell(u.DeptCellNum.Value)?.StringCellValue,
                            TypeName = thead?.CellValue,
                            CellValue = value,
                            Annotation = row.GetCell(thead.PointCell)?.CellComment?.String?.String,
                            UnitType = u.UnitType,
                            FactorValue = (sheet.GetRow(u.FactorRow.Value)?.GetCell(thead.PointCell)?.NumericCellValue).To<decimal?>(),
                            IsFactor = true
                        };
                        // Only the rightmost header is checked for remark text; if it contains
                        // "备注", that cell's text in the current row becomes the record's Remark.
                        var realHeads = heads.OrderByDescending(t => t.PointCell).First();
                        if (realHeads.CellValue.Contains("备注"))
                        {
                            perData.Remark = row.GetCell(realHeads.PointCell)?.StringCellValue;
                        }
                        perDatas.Add(perData);
                    }
                }
            }
            return perDatas;
        }
    }
}
