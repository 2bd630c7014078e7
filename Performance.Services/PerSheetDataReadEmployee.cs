/*
 * Reads the personal workload sheet into one PerDataEmployee record per data row, locating each
 * field by its header text. ReadData checks that all required headers exist, then reads from row
 * index 2 to the last row. It keeps only rows that have both an accounting unit and a reference
 * object.
 */
using NPOI.SS.UserModel;
using Performance.DtoModels;
using Performance.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    /// <summary>
    /// 个人绩效工作量表格解析
    /// </summary>
    public class PerSheetDataReadEmployee : IPerSheetDataRead, IAutoInjection
    {
        public PerSheetPoint Point => new PerSheetPoint { HeaderFirstRowNum = 1, HeaderLastRowNum = 1, HeaderFirstCellNum = 0, DataFirstRowNum = 2 };
        public List<IPerData> ReadData(ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> perDatas = new List<IPerData>();
            // Each text here must match a header exactly; "核算单元" appears twice, which only repeats
            // the same check.
            var columns = new string[] { "核算单元", "核算单元", "人员工号", "医生姓名", "职务分类",
                "绩效基数核算参考对象","绩效基数核算系数","人员分类","岗位系数","参加工作时间","考核得分率",
            "出勤率","其他绩效","医院奖罚","调节系数"
            };
            foreach (var c in columns)
            {
                if (!perHeader.Any(p => p.CellValue == c))
                {
                    // Throws on the first missing header, naming the sheet and the column, before
                    // any row is read.
                    throw new NullReferenceException($"sheet \'{sheet.SheetName}\'中列\'{c}\'为空");
                }
            }

            // LastRowNum is the index of the last row, so the +1 bound makes the loop include it.
            for (int r = Point.DataFirstRowNum.Value; r < sheet.LastRowNum + 1; r++)
            {
                var row = sheet.GetRow(r);
                // Rows that were never created in the sheet come back null from GetRow and are
                // skipped.
                if (row is null) continue;
                // AccountingUnit and Department both read the "核算单元" column, so they hold the same
                // text. The staff number uses ToString, so a numeric cell still becomes text.
                // Numeric fields go through To<decimal?>, and the work date goes through
                // GetCellDatetimeValue.
                var perData = new PerDataEmployee()
                {
                    RowNumber = r,
                    AccountingUnit = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "核算单元").PointCell)?.StringCellValue,
                    Department = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "核算单元").PointCell)?.StringCellValue,
                    PersonnelNumber = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "人员工号").PointCell)?.ToString(),
                    DoctorName = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "医生姓名").PointCell)?.StringCellValue,
                    JobTitle = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "职务分类").PointCell)?.StringCellValue,

                    FitPeople = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "绩效基数核算参考对象").PointCell)?.StringCellValue,
                    FitPeopleRatio = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "绩效基数核算系数").PointCell)?.NumericCellValue).To<decimal?>(),
                    AccountType = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "人员分类").PointCell)?.StringCellValue,
                    PostCoefficient = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "岗位系数").PointCell)?.NumericCellValue).To<decimal?>(),
                    WorkTime = NopiSevice.GetCellDatetimeValue(row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "参加工作时间").PointCell)),

                    ScoreAverageRate = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "考核得分率").PointCell)?.NumericCellValue).To<decimal?>(),
                    Attendance = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "出勤率").PointCell)?.NumericCellValue).To<decimal?>(),
                    OthePerfor = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "其他绩效").PointCell)?.NumericCellValue).To<decimal?>(),
                    Punishment = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "医院奖罚").PointCell)?.NumericCellValue).To<decimal?>(),
                    Adjust = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "调节系数").PointCell)?.NumericCellValue).To<decimal?>()
                };
                // Rows missing either value are dropped; for example, a row with a unit but an
                // empty "绩效基数核算参考对象" cell is left out.
                if (!string.IsNullOrEmpty(perData.AccountingUnit) && !string.IsNullOrEmpty(perData.FitPeople))
                    perDatas.Add(perData);
            }
            return perDatas;
        }
    }
}
