/*
 * Reads a special-unit sheet whose header is on row index 1 and whose data start at index 2,
 * finding each value by its header title rather than a fixed column. ReadData first requires all
 * nine titles and then builds one PerDataSpecialUnit per row. The department is resolved through
 * IsMergeCell when it lies in a merged block, and falls back to the previous row's unit when still
 * blank. Only rows with indicator text and an indicator score are returned.
 */
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Performance.DtoModels;
using Performance.Infrastructure;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Performance.Services
{
    public class PerSheetDataReadSpecialUnit : IPerSheetDataRead, IAutoInjection
    {
        public PerSheetPoint Point => new PerSheetPoint()
        {
            HeaderFirstRowNum = 1,
            HeaderLastRowNum = 1,
            HeaderFirstCellNum = 0,
            DataFirstRowNum = 2,
        };

        public List<IPerData> ReadData(NPOI.SS.UserModel.ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> perDataList = new List<IPerData>();

            string preTitle;

            // Every listed title must appear among the headers, because the lookups below call
            // PointCell on the result of FirstOrDefault.
            string[] lstColNmae = new string[] {
                "量化指标","数量","量化指标绩效分值","科室","人数","考核得分率","其他绩效","医院奖罚","调节系数"
            };

            for (int i = 0; i < lstColNmae.Length; i++)
            {
                string item = lstColNmae[i];
                if (!perHeader.Any(p => p.CellValue == item))
                {
                    throw new NullReferenceException($"sheet '{sheet.SheetName}'中列'{item}'为空");
                }
            }
            // Carries the last resolved unit forward to rows whose department is blank. It is
            // updated for every non-null row, including rows left out of the result.
            preTitle = "";
            for (int IntNumber = this.Point.DataFirstRowNum.Value; IntNumber < sheet.LastRowNum + 1; IntNumber++)
            {
                var row = sheet.GetRow(IntNumber);
                if (row == null) continue;

                PerDataSpecialUnit item = new PerDataSpecialUnit()
                {
                    RowNumber = IntNumber,
                    QuantitativeIndicators = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "量化指标").PointCell)?.StringCellValue,
                    Quantity = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "数量").PointCell)?.NumericCellValue.To<decimal?>(),
                    QuantitativeIndicatorsValue = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "量化指标绩效分值").PointCell)?.NumericCellValue.To<decimal?>(),
                };
                var ss = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "科室").PointCell)?.StringCellValue;
                var cell = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "科室").PointCell);
                // In a merged block the text is held in the block's first row, so a later row
                // rereads the department there (s.X is the row). For example, a department merged
                // across rows 2 to 4 is read from row 2 when handling rows 3 and 4.
                if (cell != null && IsMergeCell(cell, out var s, out var e))
                {
                    if (IntNumber != s.X)
                    {
                        // From here on, row is the block's first row. So 人数, 考核得分率, 其他绩效, 医院奖罚 and
                        // 调节系数 below also come from that row, while the indicator, quantity and
                        // score above came from the current row.
                        row = sheet.GetRow(s.X);
                        cell = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "科室").PointCell);
                        ss = cell?.StringCellValue;
                    }
                }
                // This also covers a department cell that is missing from the row, since then ss
                // is null.
                if (string.IsNullOrEmpty(ss))
                {
                    ss = preTitle;
                }

                item.AccountingUnit = item.Department = ss;



                item.Number = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "人数").PointCell)?.NumericCellValue.To<decimal?>();

                item.ScoringAverage = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "考核得分率").PointCell)?.NumericCellValue.To<decimal?>();
                item.OtherPerfor = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "其他绩效").PointCell)?.NumericCellValue.To<decimal?>();
                item.Punishment = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "医院奖罚").PointCell)?.NumericCellValue.To<decimal?>();
                item.Adjust = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "调节系数").PointCell)?.NumericCellValue.To<decimal?>();


                // Rows without indicator text or score are dropped, but they still update
                // preTitle.
                if (!string.IsNullOrEmpty(item.QuantitativeIndicators) && item.QuantitativeIndicatorsValue != null)
                {
                    perDataList.Add(item);
                }
                preTitle = item.AccountingUnit;
            }
            return perDataList;
        }
        /// <summary>
        /// Checks whether the cell lies in any merged region of its own sheet, using the cell's row
        /// and column indexes.
        /// </summary>
        public static bool IsMergeCell(ICell cell, out Point start, out Point end)
        {
            return IsMergeCell(cell.Sheet, cell.RowIndex, cell.ColumnIndex, out start, out end);
        }
        /// <summary>
        /// 根据单元格坐标判断此单元格是否属于合并单元格（是的话获取到合并后的开始坐标与结束坐标）
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="rowIndex">单元格所在行索引</param>
        /// <param name="colIndex">单元格所在列索引</param>
        /// <param name="start">属于合并单元格时返回的开始坐标</param>
        /// <param name="end">属于合并单元格时返回的结束坐标</param>
        /// <returns>是否是合并单元格</returns>
        private static bool IsMergeCell(ISheet sheet, int rowIndex, int colIndex, out Point start, out Point end)
        {
            // Returns false with both points at (0,0) for negative indexes or when no region
            // contains the cell. Otherwise the first matching region in sheet order wins, with X
            // holding the row and Y the column.
            bool sign = false;
            start = new Point(0, 0);
            end = new Point(0, 0);

            if (rowIndex < 0 || colIndex < 0)
            {
                return sign;
            }

            int sheetMergerCount = sheet.NumMergedRegions;
            for (int i = 0; i < sheetMergerCount; i++)
            {
                CellRangeAddress ca = sheet.GetMergedRegion(i);
                if (rowIndex >= ca.FirstRow && rowIndex <= ca.LastRow && colIndex >= ca.FirstColumn && colIndex <= ca.LastColumn)
                {
                    start = new Point(ca.FirstRow, ca.FirstColumn);
                    end = new Point(ca.LastRow, ca.LastColumn);
                    sign = true;
                    break;
                }

            }

            return sign;
        }
    }
}
