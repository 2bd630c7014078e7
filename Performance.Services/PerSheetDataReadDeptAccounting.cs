/*
 * Reads the accounting-unit sheet into one PerDataAccountBaisc record per data row. Each field is
 * found by matching its header text, not by a fixed column. ReadData first checks that every
 * required header is present, then walks the data rows and keeps those whose unit type is filled
 * in. UnitType is a separate helper that turns a group name into a numeric code.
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
    /// 核算单元绩效工作量解析
    /// </summary>
    public class PerSheetDataReadDeptAccounting : IPerSheetDataRead, IAutoInjection
    {
        /// <summary>
        /// The header is the single row at index 1 (NPOI row indexes start at zero), and data
        /// starts on the next row, index 2.
        /// </summary>
        public PerSheetPoint Point => new PerSheetPoint { HeaderFirstRowNum = 1, HeaderLastRowNum = 1, HeaderFirstCellNum = 0, DataFirstRowNum = 2 };
        public List<IPerData> ReadData(ISheet sheet, List<PerHeader> perHeader)
        {
            List<IPerData> perDatas = new List<IPerData>();
            // Every one of these header texts must appear in perHeader, so a sheet missing any of
            // them is rejected before any row is read.
            var columns = new string[] { "核算单元类型", "核算单元", "科室名称", "效率绩效人数",
            "科主任/护士长人数","核算单元人员数量","预算比例","倾斜系数","工作量倾斜系数","保底绩效参考标准","保底绩效系数",
            "其他绩效1","其他绩效2","医院奖罚","考核得分率","调节系数"};
            foreach (var c in columns)
            {
                if (!perHeader.Any(p => p.CellValue == c))
                {
                    // Reports only the first missing column, by sheet name and header text; the
                    // columns after it are not checked.
                    throw new NullReferenceException($"sheet \'{sheet.SheetName}\'中列\'{c}\'为空");
                }
            }

            // LastRowNum is the index of the last row, so the +1 bound includes it; with data on
            // rows 2 to 10 the loop runs r = 2 through 10.
            for (int r = Point.DataFirstRowNum.Value; r < sheet.LastRowNum + 1; r++)
            {
                var row = sheet.GetRow(r);
                // Rows that were never created in the sheet come back null from GetRow and are
                // skipped.
                if (row is null) continue;
                // Each header lookup finds a match because of the check above; if two headers
                // share a text, FirstOrDefault takes the leftmost in list order. Text fields read
                // the string value, and the others read the numeric value and convert it with
                // To<decimal>.
                var perData = new PerDataAccountBaisc()
                {
                    RowNumber = r,
                    UnitType = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "核算单元类型").PointCell)?.StringCellValue,
                    AccountingUnit = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "核算单元").PointCell)?.StringCellValue,
                    Department = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "科室名称").PointCell)?.StringCellValue,

                    PermanentStaff = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "效率绩效人数").PointCell)?.NumericCellValue).To<decimal>(),
                    ManagerNumber = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "科主任/护士长人数").PointCell)?.NumericCellValue).To<decimal>(),
                    Number = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "核算单元人员数量").PointCell)?.NumericCellValue).To<decimal>(),
                    BasicFactor = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "预算比例").PointCell)?.NumericCellValue).To<decimal>(),
                    SlopeFactor = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "倾斜系数").PointCell)?.NumericCellValue).To<decimal>(),
                    WorkSlopeFactor = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "工作量倾斜系数").PointCell)?.NumericCellValue).To<decimal>(),
                    MinimumReference = row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "保底绩效参考标准").PointCell)?.StringCellValue,
                    MinimumFactor = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "保底绩效系数").PointCell)?.NumericCellValue).To<decimal>(),
                    OtherPerfor1 = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "其他绩效1").PointCell)?.NumericCellValue).To<decimal>(),
                    OtherPerfor2 = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "其他绩效2").PointCell)?.NumericCellValue).To<decimal>(),
                    Extra = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "医院奖罚").PointCell)?.NumericCellValue).To<decimal>(),
                    ScoringAverage = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "考核得分率").PointCell)?.NumericCellValue).To<decimal>(),
                    AdjustFactor = (row.GetCell(perHeader.FirstOrDefault(p => p.CellValue == "调节系数").PointCell)?.NumericCellValue).To<decimal>()
                };
                // A row with an empty or missing unit-type cell is dropped, so blank rows produce
                // no record.
                if (!string.IsNullOrEmpty(perData.UnitType))
                    perDatas.Add(perData);
            }
            return perDatas;
        }

        /// <summary>
        /// Maps the three group names to 1, 2 and 3, and any other text, including null, to 0. For
        /// example, "护理组" returns 2.
        /// </summary>
        public int UnitType(string unitType)
        {
            switch (unitType)
            {
                case "医生组":
                    return 1;
                case "护理组":
                    return 2;
                case "医技组":
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
