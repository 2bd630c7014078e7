/*
 * Static helpers that read one NPOI cell as text, as a nullable decimal or as a nullable DateTime,
 * returning null for a null cell or a cell type they do not handle. The text and decimal readers
 * also catch any exception raised while reading and return null instead, while the date reader has
 * no such catch.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.Infrastructure;
using System;
using System.Text.RegularExpressions;

namespace Performance.Services
{
    /// <summary>
    /// 读取 excel 服务类
    /// </summary>
    public class NopiSevice
    {
        /// <summary>
        /// 获取单元格字符串类型的值
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static string GetCellStringValue(ICell cell)
        {
            if (cell != null)
            {
                try
                {
                    switch (cell.CellType) //CellType是一个枚举类型，代表每个单元格的类型
                    {
                        // Date-formatted numeric cells also land here, so they come back as the
                        // text of their underlying number rather than as a date.
                        case CellType.Numeric: return cell.NumericCellValue.ToString();
                        case CellType.String: return cell.StringCellValue.ToString();
                        // Formula cells are read through their cached result, as text when the
                        // formula gives text and as a number otherwise.
                        case CellType.Formula: return cell.CachedFormulaResultType == CellType.String ? cell.StringCellValue : cell.NumericCellValue.ToString();
                        // Blank, boolean and error cells fall through to the null at the end.
                        default:
                            break;
                    }
                }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// 获取单元格字符串类型的值
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static decimal? GetCellValue(ICell cell)
        {
            if (cell != null)
            {
                try
                {
                    switch (cell.CellType) //CellType是一个枚举类型，代表每个单元格的类型
                    {
                        case CellType.Numeric: return cell.NumericCellValue.To<decimal?>();
                        case CellType.String: return cell.StringCellValue.To<decimal?>();
                        // Unlike GetCellStringValue, a formula is read only through its numeric
                        // result, whatever result type it cached.
                        case CellType.Formula: return cell.NumericCellValue.To<decimal?>();
                        default:
                            break;
                    }
                }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// 获取 excel 单元格的值
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static DateTime? GetCellDatetimeValue(ICell cell)
        {
            if (cell != null)
            {
                //第一种情况 ,日期格式的数据
                if (cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell))
                {
                    return cell.DateCellValue;
                }
                else if (cell.CellType == CellType.String)
                {
                    //第二种情况 , 日期类型是字符串的。
                    string pattern = @"(19|20)\d{2}(-|/)[01]?\d(-|/)[0123]?\d( [012]?\d\:\d{2}\:\d{2})?";
                    // The regex is not anchored, so its first match is compared with the whole
                    // trimmed text, and text with anything before or after the date, such as a
                    // note, is rejected.
                    if (!string.IsNullOrEmpty(cell.StringCellValue) && Regex.Match(cell.StringCellValue.Trim(), pattern).ToString() == cell.StringCellValue.Trim())
                    {
                        return cell.StringCellValue.To<DateTime>();
                    }
                }
            }
            return null;
        }

    }
}
