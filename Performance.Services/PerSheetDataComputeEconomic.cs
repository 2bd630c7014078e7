/*
 * Builds the economic summary sheet in three passes that must run in order. MergeCompute turns the
 * medical-technology, nursing and surgery sheets of a workbook into one grid of per-unit values
 * with two-level headers. OnceCompute appends a subtotal block after each group. TwiceCompute then
 * adds a final block that nets those subtotals, counting surgery rows as negative. The headers are
 * linked to their values by SignID and positioned by PointCell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;

namespace Performance.Services {
    public class PerSheetDataComputeEconomic : IAutoInjection {
        /// <summary>
        /// The three sheet types are handled in a fixed order, so the columns always run in that
        /// order. Each sheet adds one child column per unit type whose value is at most 3.
        /// </summary>
        public PerSheet MergeCompute(PerExcel excel, List<cof_income> incomeconfs) {
            PerSheet result = new PerSheet {
                SheetName = "科室经济核算汇总表",
                ModuleName = "科室经济核算汇总表",
                PerHeader = new List<PerHeader>(),
                PerData = new List<IPerData>()
            };
            List<PerData> datas = new List<PerData>();
            result.PerHeader.Add(new PerHeader() {
                CellValue = "核算单元",
                Level = 0,
                MergeCell = 1,
                MergeRow = 2,
                PointCell = 0,
                PointRow = 0,
            });
            // Column 0 holds the accounting-unit header, so the data columns start at 1.
            int cell = 1;
            var types = new SheetType[] { SheetType.医技组, SheetType.护理组, SheetType.手术组 };
            foreach (var type in types) {
                var sheets = excel.PerSheet.Where(t => t.SheetType == type);
                if (!sheets.Any())
                    continue;
                bool hasdata = false;

                List<PerHeader> pheads = new List<PerHeader>();
                // A separate counter is used so that the group header still starts at cell while
                // the child columns move right.
                int cellnumber = cell;
                foreach (var sheet in sheets) {
                    var dataList = sheet.PerData.Select(t => (PerData)t);
                    // A group header is added only if at least one of its sheets has rows. The
                    // child headers in pheads are built either way.
                    if (!hasdata && dataList != null && dataList.Count() > 0) {
                        hasdata = true;
                    }
                    foreach (var item in EnumHelper.GetItems<UnitType>().Where(t => t.Value <= 3)) {
                        var where = dataList.Where(t => t.UnitType == item.Name);
                        string typeName = GetCleanSheetName(sheet.SheetName) + "(" + item.Name + ")";
                        // Child headers sit at level 1 in the column given by cellnumber. Their
                        // SignID is copied onto the data rows below.
                        var child = new PerHeader(1, cellnumber, typeName, 1, 1, 1, null, 2);
                        pheads.Add(child);
                        // Rows with a blank accounting unit or no value are dropped. The rest are
                        // grouped so that each accounting unit gets one value per column. The lazy
                        // Select runs during AddRange, while child and item still hold this
                        // iteration's values.
                        var cals = where.Where(t => !String.IsNullOrWhiteSpace(t.AccountingUnit) && t.CellValue.HasValue).GroupBy(t => t.AccountingUnit)
                            .Select(t => {
                                // ComputRule 2 marks surgery-group values, which TwiceCompute
                                // subtracts. Every other group gets rule 1.
                                return new PerData {
                                    SignID = child.SignID,
                                    UnitType = item.Name,
                                    AccountingUnit = t.Key,
                                    CellValue = ComputeValue(t, sheet.SheetName, item.Name, incomeconfs),
                                    TypeName = typeName,
                                    RowNumber = dataList.FirstOrDefault(s => s.AccountingUnit == t.Key && s.UnitType == item.Name)?.RowNumber ?? 0, //按核算单元计算
                                    ComputRule = type == SheetType.手术组 ? 2 : 1
                                };
                            });
                        datas.AddRange(cals);
                        cellnumber++;
                    }
                }
                // The column counter advances by pheads.Count even if the header is skipped, so an
                // empty group still takes up its columns.
                if (hasdata) {
                    PerHeader ph = new PerHeader(0, cell, type.GetDescription(), 1, 1, pheads.Count, pheads, 2);
                    result.PerHeader.Add(ph);
                }
                cell += pheads.Count;
            }

            int number = 0;
            // Row numbers are renumbered densely in order of each unit's lowest original row. For
            // example, units A at row 5 and B at row 2 become B=0 and A=1. Every row of a unit
            // gets the same number.
            foreach (var accountingUnit in datas.OrderBy(t => t.RowNumber).Select(t => t.AccountingUnit).Distinct()) {
                datas.Where(t => t.AccountingUnit == accountingUnit).ToList().ForEach(item => { item.RowNumber = number; });
                number++;
            }

            result.PerData.AddRange(datas);
            return result;
        }
        /// <summary>
        /// 根据conf计算值
        /// </summary>
        private decimal? ComputeValue(IGrouping<string, PerData> group, string sheetName, string unit, List<cof_income> incomeconfs) {
            // Factor rows are weighted by FactorValue, and a missing factor counts as 0. For
            // example, a value of 100 with a factor of 0.5 contributes 50.
            decimal? rtnvalue = group.Sum(s => s.IsFactor ? s.CellValue * (s.FactorValue ?? 0) : s.CellValue);
            // Every matching config multiplies the value, so matches compound. For example, a sum
            // of 100 with ratios of 0.5 and 0.8 gives 40.
            foreach (var item in incomeconfs) {
                if (sheetName.Contains(item.SheetNameKeyword) && item.UnitName == unit)
                    rtnvalue = rtnvalue * item.Value;
            }
            return rtnvalue;
        }

        private string GetCleanSheetName(string sheetName) {
            // Removes the group words, spaces, dots and every digit. For example, "3. 医生组ABC"
            // becomes "ABC".
            sheetName = sheetName.Trim().Replace("医生组", "").Replace("护理组", "").Replace(" ", "").Replace(".", "");
            sheetName = System.Text.RegularExpressions.Regex.Replace(sheetName, @"\d", "");
            return sheetName;
        }

        public PerSheet OnceCompute(PerSheet sheet) {
            var datas = sheet.PerData.Select(t => (PerData)t);
            int phead = 0;
            // Shifts each parent header and its children right by 3 for every earlier parent. This
            // makes room for the three-column subtotal block inserted after each group. The first
            // group moves by 0 and the second by 3.
            foreach (var header in sheet.PerHeader) {
                if (header.IsHasChildren) {
                    header.PointCell += phead;
                    header.Children.ForEach(item => { item.PointCell += phead; });
                    phead += 3;
                }
            }
            List<PerHeader> pheads = new List<PerHeader>();
            List<PerData> pdats = new List<PerData>();
            foreach (var header in sheet.PerHeader) {
                if (header.IsHasChildren) {
                    int maxcell = header.Children.Max(t => t.PointCell);
                    // The subtotal header starts just after the group's last shifted child column.
                    PerHeader secondhead = new PerHeader(0, maxcell + 1, " " + header.CellValue + "合计", 0, 1, 3, new List<PerHeader>(), 1);
                    pheads.Add(secondhead);
                    // Rows are matched to the group by TypeName against the child header texts set
                    // in MergeCompute.
                    var allergang = datas.Where(t => header.Children.Select(s => s.CellValue).Contains(t.TypeName));
                    int pointcell = 0;
                    foreach (var item in EnumHelper.GetItems<UnitType>().Where(t => t.Value <= 3)) {
                        var arr = allergang.Where(t => t.UnitType == item.Name);
                        // The pre-increment places the subtotal columns at maxcell+1, maxcell+2
                        // and so on.
                        PerHeader childHead = new PerHeader(1, maxcell + (++pointcell), item.Name, 1, 1, 1, null, 1);
                        secondhead.Children.Add(childHead);
                        // Values are summed per accounting unit. RowNumber is the same for every
                        // row of a unit after MergeCompute, so taking it from the first row is
                        // enough. ComputRule is taken from the first row.
                        var pdat = arr.Where(t => t.CellValue.HasValue).GroupBy(t => t.AccountingUnit).Select(t => {
                            return new PerData {
                                UnitType = item.Name,
                                AccountingUnit = t.Key,
                                CellValue = t.Sum(s => s.CellValue),//按核算单元计算
                                TypeName = item.Name,
                                RowNumber = t.FirstOrDefault()?.RowNumber ?? 0,
                                IsTotal = 1,
                                PointCell = maxcell + pointcell,
                                ComputRule = t.Select(s => s.ComputRule).Distinct().First(),
                                SignID = childHead.SignID
                            };
                        });
                        pdats.AddRange(pdat);
                    }
                }
            }
            // New headers and rows are appended only after both loops. This is because the loops
            // enumerate these same lists, and adding to a List during enumeration throws.
            sheet.PerHeader.AddRange(pheads);
            sheet.PerData.AddRange(pdats);
            return sheet;
        }


        public (PerSheet, List<PerData>) TwiceCompute(PerSheet sheet) {
            // Takes the right-most header, which must exist. The new block starts after its last
            // child, or after the header itself if it has no children.
            var head = sheet.PerHeader.OrderByDescending(t => t.PointCell).FirstOrDefault();
            int thiscell = head.Children != null && head.Children.Count > 0 ? head.Children.Max(t => t.PointCell) + 1 : head.PointCell + 1;
            PerHeader headdefine = new PerHeader(0, thiscell, "科室可核算业绩收入", 0, 1, 3, new List<PerHeader>(), 1);
            var datas = sheet.PerData.Select(t => (PerData)t);

            List<PerData> result = new List<PerData>();
            // Only the OnceCompute subtotals (IsTotal 1) are used, grouped so that each unit type
            // gets one column.
            var groups = datas.Where(t => (t.IsTotal == 1 && t.CellValue.HasValue)).GroupBy(t => t.UnitType);
            foreach (var group in groups) {
                PerHeader childHead = new PerHeader(1, thiscell, group.Key, 1, 1, 1, null, 1);
                headdefine.Children.Add(childHead);
                // Per accounting unit, surgery subtotals are subtracted. For example, 500 from
                // medical technology plus 200 from surgery gives 300.
                var pdats = group.GroupBy(t => t.AccountingUnit).Select(t => {
                    return new PerData {
                        UnitType = group.Key,
                        AccountingUnit = t.Key,
                        CellValue = t.Sum(s => s.ComputRule == 2 ? (s.CellValue * (-1)) : s.CellValue),
                        TypeName = group.Key,
                        RowNumber = t.FirstOrDefault()?.RowNumber ?? 0,
                        IsTotal = 1,
                        PointCell = thiscell,
                        ComputRule = t.Select(s => s.ComputRule).Distinct().First(),
                        SignID = childHead.SignID
                    };
                });
                result.AddRange(pdats);
                // Each unit type takes the next column. The first child shares its column with the
                // parent header.
                thiscell++;
            }
            sheet.PerHeader.Add(headdefine);
            sheet.PerData.AddRange(result);
            return (sheet, result);
        }
    }
}
