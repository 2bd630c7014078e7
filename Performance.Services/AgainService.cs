/*
 * Reads a second-allocation spreadsheet into a PerAgainExcel. The public ReadData opens the
 * workbook at the record's path and finds the sheet with the fixed name. It has PerHeaderService
 * build the header tree from that sheet, then passes the sheet and headers to the private
 * ReadData. That method walks each data row, producing one PerAgainEmployee from the fixed columns
 * through FixatRowRead and one PerAgainData per non-zero pay column through SlideRowRead. Two
 * zero-based row indexes held in fields decide where data and factors are read.
 */
using Performance.Infrastructure;
using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.DtoModels;
using Performance.EntityModels;
using System.Linq;

namespace Performance.Services
{
    public class AgainService : IAutoInjection
    {
        PerHeaderService perHeaderService;
        /// <summary>
        /// Zero-based index of the first employee row; the private ReadData starts here rather than
        /// at the DataFirstRowNum given to the header point.
        /// </summary>
        private int DataFirstRowNum = 4;
        /// <summary>
        /// Zero-based index of the row holding each pay column's factor, read by SlideRowRead for
        /// every non-zero item.
        /// </summary>
        private int FactorRow = 3;
        public AgainService(PerHeaderService perHeaderService)
        {
            this.perHeaderService = perHeaderService;
        }
        public PerAgainExcel ReadData(per_againallot again)
        {
            using (FileStream fsRead = new FileStream(again.Path, FileMode.Open))
            {

                IWorkbook wk;
                // Only a ".xlsx" extension selects the XSSF (OOXML) reader; any other extension is
                // opened as a legacy HSSF workbook.
                if (FileHelper.GetExtension(again.Path) == ".xlsx")
                {
                    wk = new XSSFWorkbook(fsRead);
                }
                else
                {
                    wk = new HSSFWorkbook(fsRead);
                }
                // Only the first sheet with the matching name is read, since the method returns
                // from inside the loop.
                for (int i = 0; i < wk.NumberOfSheets; i++)
                {
                    ISheet sheet = wk.GetSheetAt(i);
                    if (sheet.SheetName == "二次分配表")
                    {
                        // Header rows 1 and 2 are zero-based, so the header tree is built from the
                        // second and third spreadsheet rows.
                        PerSheetPoint point = new PerSheetPoint()
                        {
                            DataFirstRowNum = 2,
                            HeaderFirstCellNum = 0,
                            HeaderFirstRowNum = 1,
                            HeaderLastRowNum = 2,
                        };
                        List<PerHeader> perHeader = perHeaderService.GetPerHeader(sheet, point);
                        var result = ReadData(sheet, perHeader);
                        return new PerAgainExcel()
                        {
                            Header = result.Item1,
                            AgainData = result.Item2,
                            AgainEmployee = result.Item3
                        };
                    }
                }
            }
            // When no sheet has the matching name, the caller gets null rather than an empty
            // result.
            return null;
        }

        private (PerHeader, List<PerAgainData>, List<PerAgainEmployee>) ReadData(ISheet sheet, List<PerHeader> perHeader)
        {
            List<PerAgainData> againDatas = new List<PerAgainData>();
            List<PerAgainEmployee> employee = new List<PerAgainEmployee>();

            // The pay header's children are the per-item columns fed to SlideRowRead; without this
            // header or its children, no row is read and the lists come back empty with a null
            // header.
            PerHeader header = perHeader.FirstOrDefault(p => p.CellValue == "工作量绩效工资");
            if (header != null && header.Children != null)
            {
                // LastRowNum is the zero-based index of the last row, so the +1 makes the bound
                // inclusive; with LastRowNum 10, rows 4 to 10 are read.
                for (int r = DataFirstRowNum; r < sheet.LastRowNum + 1; r++)
                {
                    var row = sheet.GetRow(r);
                    // Rows absent from the sheet come back null and are skipped, adding neither an
                    // employee nor any items.
                    if (row != null)
                    {
                        employee.Add(FixatRowRead(perHeader, r, row));
                        againDatas.AddRange(SlideRowRead(sheet, header, r, row));
                    }
                }
            }
            return (header, againDatas, employee);
        }

        private List<PerAgainData> SlideRowRead(ISheet sheet, PerHeader header, int r, IRow row)
        {
            List<PerAgainData> agains = new List<PerAgainData>();
            for (int i = 0; i < header.Children.Count(); i++)
            {
                PerHeader child = header.Children.ElementAt(i);
                var cellValue = NopiSevice.GetCellValue(row.GetCell(child.PointCell));
                // Empty and zero cells add no item. For example, a child at column 7 holding 150
                // in row 5 yields RowNumber 5 and CellValue 150, with its factor read from row 3,
                // column 7.
                if (cellValue.HasValue && cellValue.Value != 0)
                {
                    // Each pay column's factor is read from the factor row in the same column.
                    // A missing factor row, or text that does not parse as a decimal, gives a null
                    // factor, and the item is then flagged with IsFactor 2 instead of 1.
                    string factorValue = sheet.GetRow(FactorRow)?.GetCell(child.PointCell)?.ToString();

                    var factVal = factorValue.To<decimal?>();
                    PerAgainData data = new PerAgainData()
                    {
                        RowNumber = r,
                        TypeName = child?.CellValue,
                        CellValue = cellValue,
                        IsTotal = 2,
                        IsFactor = factVal.HasValue ? 1 : 2,
                        FactorValue = factVal,
                        Annotation = row.GetCell(child.PointCell)?.CellComment?.String?.String,
                        SignID = child.SignID
                    };

                    agains.Add(data);
                }
            }
            return agains;
        }

        private static PerAgainEmployee FixatRowRead(List<PerHeader> perHeader, int r, IRow row)
        {
            // Each fixed column is located by matching header text, so all nine headers must be
            // present in perHeader. Name and job title stay strings; the rest are converted with
            // To<decimal?>, giving null when the cell is missing.
            return new PerAgainEmployee()
            {
                RowNumber = r,
                Name = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "姓名").PointCell)?.ToString(),
                JobTitle = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "职务").PointCell)?.ToString(),
                JobFactor = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "职称系数").PointCell)?.ToString().To<decimal?>(),
                Attendance = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "出勤").PointCell)?.ToString().To<decimal?>(),
                YearFactor = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "年资").PointCell)?.ToString().To<decimal?>(),
                Award = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "重点奖励").PointCell)?.ToString().To<decimal?>(),
                Allowance = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "管理津贴").PointCell)?.ToString().To<decimal?>(),
                AlonePerfor = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "单独核算人员绩效").PointCell)?.ToString().To<decimal?>(),
                NightShift = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "夜班费").PointCell)?.ToString().To<decimal?>(),
            };
        }
    }
}
