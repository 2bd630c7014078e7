/*
 * Turns each non-zero cell to the right of the department column into its own PerData record, so
 * one sheet row can yield several records, one per measure column. The accounting unit and
 * department come from fixed columns 1 and 2. The unit type comes from column 0 unless the sheet
 * name names a group.
 */
using NPOI.SS.UserModel;
using Performance.DtoModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    /// <summary>
    /// 核算单元绩效工作量结果解析
    /// </summary>
    public class PerSheetDataReadDeptAccountingSpecial : IPerSheetDataRead, IAutoInjection
    {
        /// <summary>
        /// Column 1 holds the accounting unit and column 2 the department, and headers from column
        /// 3 onward are treated as measures.
        /// </summary>
        public PerSheetPoint Point => new PerSheetPoint
        {
            HeaderFirstRowNum = 1,
            HeaderLastRowNum = 1,
            HeaderFirstCellNum = 0,
            DataFirstRowNum = 2,
            AccountingUnit = new List<AccountingUnit>
            {
               new AccountingUnit { AccountingUnitCellNum= 1,DeptCellNum=2}
            }
        };

        public List<IPerData> ReadData(ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> perDatas = new List<IPerData>();
            AccountingUnit unit = Point.AccountingUnit.First();
            // Only headers to the right of the department column count, in column order; for
            // example, headers at columns 1, 3 and 5 leave 3 and 5.
            var heads = perHeader.Where(t => t.PointCell > unit.DeptCellNum).OrderBy(t => t.PointCell);
            for (int r = Point.DataFirstRowNum.Value; r < sheet.LastRowNum + 1; r++)
            {
                var row = sheet.GetRow(r);
                if (row is null) continue;

                for (int i = 0; i < heads.Count(); i++)
                {
                    var thead = heads.ElementAt(i);
                    var value = NopiSevice.GetCellValue(row.GetCell(thead.PointCell));
                    // Empty or zero cells produce no record, so a row with three measure columns
                    // and one non-zero value yields one record.
                    if (!value.HasValue || value == 0) continue;
                    var perData = new PerData()
                    {
                        RowNumber = r,
                        SignID = thead.SignID,
                        AccountingUnit = row.GetCell(unit.AccountingUnitCellNum.Value)?.StringCellValue,
                        Department = row.GetCell(unit.DeptCellNum.Value)?.StringCellValue,
                        TypeName = thead?.CellValue,
                        CellValue = value,
                        Annotation = row.GetCell(thead.PointCell)?.CellComment?.String?.String,
                        UnitType = row.GetCell(0)?.ToString(),
                        FactorValue = default(decimal),
                        IsFactor = false
                    };
                    // The sheet name overrides column 0. A name containing "医生组" wins even if it
                    // also contains "护理组", and a name with neither keeps column 0's text.
                    if (sheet.SheetName.Contains("医生组"))
                    {
                        perData.UnitType = "医生组";
                    }
                    else if (sheet.SheetName.Contains("护理组"))
                    {
                        perData.UnitType = "护理组";
                    }
                    perDatas.Add(perData);
                }
            }
            return perDatas;
        }
    }
}
