using System.Collections.Generic;
using Performance.DtoModels;
using Performance.EntityModels;
using NPOI.SS.UserModel;

namespace Performance.Services
{
    /// <summary>
    /// 各站点数据
    /// </summary>
    public interface IPerSheetDataRead : IAutoInjection
    {
        /// <summary>
        /// 站点
        /// </summary>
        PerSheetPoint Point { get; }
        /// <summary>
        /// 获取该站点数据
        /// </summary>
        /// <param name="perHeader">对应表头</param>
        /// <returns></returns>
        List<IPerData> ReadData(ISheet sheet, List<PerHeader> perHeader);
    }
}
