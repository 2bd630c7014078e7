/*
 * Builds NPOI cell styles for a workbook. Every style gets a black 11-point font, thin black
 * borders on all four sides and centred alignment. It then adds a fill chosen by the style type
 * and a number format chosen by the cell format. Each call adds a new style and font to the given
 * workbook, so callers should reuse a returned style rather than request one per cell.
 */
using System;
using NPOI.SS.UserModel;

namespace Performance.Services
{
    public class CellStyle
    {
        /// <summary>
        /// 设置单元格样式
        /// </summary>
        public static ICellStyle CreateCellStyle(IWorkbook wb, StyleType type = StyleType.默认,
            CellFormat format = CellFormat.默认)
        {
            // The style and font are both new objects, and the font takes effect only once it is
            // attached.
            var style = wb.CreateCellStyle();
            var font = wb.CreateFont();
            font.FontHeightInPoints = 11;
            font.FontName = "微软雅黑";
            font.Color = NPOI.HSSF.Util.HSSFColor.Black.Index;
            //最外层边框
            style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            //边框颜色
            style.BottomBorderColor = NPOI.HSSF.Util.HSSFColor.Black.Index;
            style.TopBorderColor = NPOI.HSSF.Util.HSSFColor.Black.Index;
            style.LeftBorderColor = NPOI.HSSF.Util.HSSFColor.Black.Index;
            style.RightBorderColor = NPOI.HSSF.Util.HSSFColor.Black.Index;
            style.SetFont(font);
            style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            style.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;

            // The header, coefficient and data types get solid gold, green and sky-blue fills;
            // SolidForeground is needed for the foreground colour to show. The default type, or
            // any unmatched value, leaves the cell unfilled.
            switch (type)
            {
                case StyleType.列头:
                    style.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Gold.Index;
                    style.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                    break;
                case StyleType.系数:
                    style.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Green.Index;
                    style.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                    break;
                case StyleType.数据:
                    style.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SkyBlue.Index;
                    style.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                    break;
                case StyleType.默认:
                    style.SetFont(font);
                    break;
            }

            //设置单元格的数据格式
            var dataFormat = wb.CreateDataFormat();
            // The default format, or any unmatched value, keeps the workbook's general format. For
            // example, 0.1234 shows as 12% with 百分比 and as 12.34% with 百分比2.
            switch (format)
            {
                case CellFormat.时间:
                    style.DataFormat = dataFormat.GetFormat("yyyy/mm/dd");
                    break;
                case CellFormat.数字:
                    style.DataFormat = dataFormat.GetFormat("0");
                    break;
                case CellFormat.数字2:
                    style.DataFormat = dataFormat.GetFormat("0.00");
                    break;
                case CellFormat.百分比:
                    style.DataFormat = dataFormat.GetFormat("0%");
                    break;
                case CellFormat.百分比2:
                    style.DataFormat = dataFormat.GetFormat("0.00%");
                    break;
                case CellFormat.默认:
                    style.SetFont(font);
                    break;
            }

            return style;
        }
    }
}
