/*
 * Builds a report view from a rep_report entity. The constructor copies the id, chart type, sort,
 * axis titles and units, formula, data type and filter value. ChartData is filled separately with
 * rows of X, Y, name and value.
 */
using Performance.EntityModels;
using System.Collections.Generic;

namespace Performance.DtoModels
{
    /// <summary>
    /// 报表及其图表数据
    /// </summary>
    public class ReportData
    {
        /// <summary>
        /// Reads every field from report, so a null argument throws on the first access. ChartData
        /// stays null until it is assigned.
        /// </summary>
        public ReportData(rep_report report)
        {
            ReportID = report.ID;
            ChartType = report.ChartType;
            Sort = report.Sort;
            Title = report.Title;
            XTitle = report.XTitle;
            XUnit = report.XUnit;
            YTitle = report.YTitle;
            YUnit = report.YUnit;
            VTitle = report.VTitle;
            VUnit = report.VUnit;
            NTitle = report.NTitle;
            NUnit = report.NUnit;
            Formula = report.Formula;
            DataType = report.DataType;
            FilterValue = report.FilterValue;
        }

        public int ReportID { get; set; }
        public int? ChartType { get; set; }
        public int? Sort { get; set; }
        public string Title { get; set; }
        public string XTitle { get; set; }
        public string XUnit { get; set; }
        public string YTitle { get; set; }
        public string YUnit { get; set; }
        public string VTitle { get; set; }
        public string VUnit { get; set; }
        public string NTitle { get; set; }
        public string NUnit { get; set; }
        public string Formula { get; set; }
        public int? DataType { get; set; }
        public decimal? FilterValue { get; set; }
        /// <summary>
        /// Holds the points of all series, told apart by Name, so one list can feed a multi-series
        /// chart.
        /// </summary>
        public List<ChartData> ChartData { get; set; }
    }

    /// <summary>
    /// 图表数据，列名与属性名一致（对应报表的 X、Y、N、V 轴）
    /// </summary>
    public class ChartData
    {
        public string X { get; set; }
        public string Y { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Value is nullable, so a point without a number keeps null instead of 0.
        /// </summary>
        public decimal? Value { get; set; }
    }
}
