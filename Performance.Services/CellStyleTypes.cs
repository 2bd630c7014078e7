/*
 * Declares two enums naming a cell display format and a cell style category; each trailing 默认
 * member takes the next implicit value.
 */
using AutoMapper;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;

namespace Performance.Services
{
    /// <summary>
    /// 表格字体样式
    /// </summary>
    public enum CellFormat
    {
        数字= 0,
        数字2 = 1,
        百分比 = 2,
        百分比2 = 3,
        时间 = 4,
        /// <summary>
        /// Implicitly 5, one past 时间 = 4.
        /// </summary>
        默认
    }

    /// <summary>
    /// 表格样式类型
    /// </summary>
    public enum StyleType
    {
        列头 = 0,
        系数 = 1,
        数据 = 2,
        /// <summary>
        /// Implicitly 3, one past 数据 = 2.
        /// </summary>
        默认
    }
}
