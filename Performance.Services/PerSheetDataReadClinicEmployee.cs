/*
 * Reads a clinical-service staff performance sheet into one PerDataClinicEmployee per staff row.
 * Headers sit on row 1 and data starts at row 2. ReadData first checks that every required column
 * title is present. It then finds each column by its title and copies the row's text and
 * coefficient cells into the record. Because columns are located by header text, their order in
 * the sheet does not matter.
 */
using Performance.DtoModels;
using Performance.Infrastructure;
using System;
using System.Linq;
using System.Collections.Generic;
using NPOI.SS.UserModel;

namespace Performance.Services
{
    /// <summary>
    /// 临床服务科员工绩效
    /// </summary>
    public class PerSheetDataReadClinicEmployee : IPerSheetDataRead, IAutoInjection
    {
        /// <summary>
        /// 模版配置数据
        /// </summary>
        public PerSheetPoint Point
        {
            get
            {
                return new PerSheetPoint()
                {
                    HeaderFirstRowNum = 1,
                    HeaderLastRowNum = 1,
                    HeaderFirstCellNum = 0,
                    DataFirstRowNum=2
                };
            }
        }

        public List<IPerData> ReadData(ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> Result = new List<IPerData>();
            // Header titles the sheet must contain; matching is by exact cell text against the
            // parsed headers.
            string[] titles = new string[] { "核算单元分类","核算单元","核算单元","人员工号","医生姓名","职务分类" ,"基础绩效系数",
                "岗位系数",
                "效率绩效系数",
                "规模绩效系数",
                "管理绩效发放系数",
                "考核得分率",
                "出勤率",
                "其他绩效",
                "医院奖罚",
                "调节系数"};

            for (int i = 0; i < titles.Length; i++)
            {
                var item = titles[i];
                if (!perHeader.Any(p => p.CellValue == item))
                {
                    // A missing title stops the whole read with an exception naming the sheet and
                    // the column, before any row is read.
                    throw new NullReferenceException($"sheet '{sheet.SheetName}'中列'{item}'为空");
                }
            }

            // Each lookup takes the first header with that text; none can be null because the
            // check above has already confirmed every title exists.
            var HeaderUnitType = perHeader.FirstOrDefault(p => p.CellValue == "核算单元分类");
            var HeaderDepartment = perHeader.FirstOrDefault(p => p.CellValue == "核算单元");
            var HeaderPersonnelNumber = perHeader.FirstOrDefault(p => p.CellValue == "人员工号");
            var HeaderDoctorName = perHeader.FirstOrDefault(p => p.CellValue == "医生姓名");
            var HeaderJobTitle=perHeader.FirstOrDefault(p=>p.CellValue=="职务分类");
            var HeaderBasics = perHeader.FirstOrDefault(p => p.CellValue == "基础绩效系数");
            var HeaderPostCoefficient = perHeader.FirstOrDefault(p => p.CellValue == "岗位系数");
            var HeaderEfficiency = perHeader.FirstOrDefault(p => p.CellValue == "效率绩效系数");
            var HeaderScale = perHeader.FirstOrDefault(p => p.CellValue == "规模绩效系数");
            var HeaderManagement = perHeader.FirstOrDefault(p => p.CellValue == "管理绩效发放系数");
            var HeaderScoreAverageRate=perHeader.FirstOrDefault(p=>p.CellValue=="考核得分率");
            var HeaderAttendance = perHeader.FirstOrDefault(p => p.CellValue == "出勤率");
            var HeaderOthePerfor = perHeader.FirstOrDefault(p => p.CellValue == "其他绩效");
            var HeaderPunishment = perHeader.FirstOrDefault(p => p.CellValue == "医院奖罚");
            var HeaderAdjust = perHeader.FirstOrDefault(p => p.CellValue == "调节系数");

            // Reads from the first data row through LastRowNum inclusive; missing rows are
            // skipped.
            for (int r=Point.DataFirstRowNum.Value;r< sheet.LastRowNum + 1; r++)
            {
                var Row = sheet.GetRow(r);
                if (Row == null)
                    continue;

                // Unit and department are both taken from the single 核算单元 column.
                var data = new PerDataClinicEmployee()
                {
                    RowNumber=r,
                    UnitType=Row.GetCell(HeaderUnitType.PointCell)?.StringCellValue,
                    AccountingUnit=Row.GetCell(HeaderDepartment.PointCell)?.StringCellValue,
                    Department=Row.GetCell(HeaderDepartment.PointCell)?.StringCellValue,
                    PersonnelNumber = Row.GetCell(HeaderPersonnelNumber.PointCell)?.ToString(),
                    DoctorName=Row.GetCell(HeaderDoctorName.PointCell)?.StringCellValue,
                    JobTitle=Row.GetCell(HeaderJobTitle.PointCell)?.StringCellValue,
                    Basics = Row.GetCell(HeaderBasics.PointCell)?.NumericCellValue.To<decimal?>(),
                    PostCoefficient = Row.GetCell(HeaderPostCoefficient.PointCell)?.NumericCellValue.To<decimal?>(),
                    Efficiency = Row.GetCell(HeaderEfficiency.PointCell)?.NumericCellValue.To<decimal?>(),
                    Scale = Row.GetCell(HeaderScale.PointCell)?.NumericCellValue.To<decimal?>(),
                    Management = Row.GetCell(HeaderManagement.PointCell)?.NumericCellValue.To<decimal?>(),
                    ScoreAverageRate = Row.GetCell(HeaderScoreAverageRate.PointCell)?.NumericCellValue.To<decimal?>(),
                    Attendance = Row.GetCell(HeaderAttendance.PointCell)?.NumericCellValue.To<decimal?>(),
                    OthePerfor = Row.GetCell(HeaderOthePerfor.PointCell)?.NumericCellValue.To<decimal?>(),
                    Punishment=Row.GetCell(HeaderPunishment.PointCell)?.NumericCellValue.To<decimal?>(),
                    Adjust = Row.GetCell(HeaderAdjust.PointCell)?.NumericCellValue.To<decimal?>()
                };
                // Rows lacking a unit category or a doctor name, such as blank or total lines, are
                // dropped instead of returned.
                if(!string.IsNullOrEmpty(data.UnitType) &&
                    !string.IsNullOrEmpty(data.DoctorName))
                {
                    Result.Add(data);
                }                
            }

            return Result;
        }
    }
}
