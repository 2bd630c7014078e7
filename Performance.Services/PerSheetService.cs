/*
 * Builds a PerSheet from one worksheet. The sheet type picks a reader from PerSheetDataFactory,
 * PerHeaderService reads the header tree at the reader's Point and flattens it to leaf headers,
 * and the reader then parses the data rows against those leaves. The full tree is kept in
 * PerHeader, while only the flattened list is passed to ReadData.
 */
using Dapper;
using NPOI.SS.UserModel;
using Performance.DtoModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;

namespace Performance.Services
{
    /// <summary>
    /// 收入模板读取服务
    /// </summary>
    public class PerSheetService : IAutoInjection
    {
        private PerHeaderService _perHeader;

        private PerforCofincomeRepository _perforCofincomeRepository;

        private PerforCofdrugpropRepository _perforCofdrugpropRepository;

        private PerforCofdrugtypeRepository _perforCofdrugtypeRepository;

        public PerSheetService(PerHeaderService perHeader,
            PerforCofincomeRepository perforCofincomeRepository,
            PerforCofdrugpropRepository perforCofdrugpropRepository,
            PerforCofdrugtypeRepository perforCofdrugtypeRepository)
        {
            _perHeader = perHeader;
            _perforCofincomeRepository = perforCofincomeRepository;
            _perforCofdrugpropRepository = perforCofdrugpropRepository;
            _perforCofdrugtypeRepository = perforCofdrugtypeRepository;
        }

        /// <summary>
        /// 读取特殊核算科室
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        public PerSheet SheetAccountBasicSpecial(ISheet sheet, bool isnew)
        {
            // The type is fixed to SpecialAccounting instead of coming from GetSheetType, which
            // has no name rule for that type.
            var result = new PerSheet()
            {
                SheetName = sheet.SheetName,
                SheetType = SheetType.SpecialAccounting,
                ModuleName = SheetType.SpecialAccounting.GetDescription()
            };
            var sheetRead = PerSheetDataFactory.GetDataRead(result.SheetType, isnew);
            // GetPerHeader fills any unset header bounds on the Point it is handed, and this
            // happens before ReadData runs.
            var sheetHearers = _perHeader.GetPerHeader(sheet, sheetRead.Point);
            var sheetReverse = _perHeader.GetPerHeaderReverse(sheetHearers);

            result.PerHeader = sheetHearers;
            result.PerData = sheetRead.ReadData(sheet,sheetReverse);
            return result;
        }

        /// <summary>
        /// 根据类型读取模板数据
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        public PerSheet Sheet(ISheet sheet, bool isnew)
        {
            var result = new PerSheet();
            //读取报表名称
            result.SheetName = sheet.SheetName;
            //报表类型
            result.SheetType = GetSheetType(sheet.SheetName);
            result.ModuleName = result.SheetType.GetDescription();
            // An unrecognised name returns null, so the fields set above are dropped along with
            // the result.
            if (result.SheetType == SheetType.Unkonwn)
            {
                return null;
            }
            // isnew changes the reader only for Income sheets.
            var sheetRead = PerSheetDataFactory.GetDataRead(result.SheetType,isnew);
            var sheetHearers = _perHeader.GetPerHeader(sheet, sheetRead.Point);
            var sheetReverse = _perHeader.GetPerHeaderReverse(sheetHearers);

            result.PerHeader = sheetHearers;
            result.PerData = sheetRead.ReadData(sheet, sheetReverse);
            return result;
        }

        /// <summary>
        /// 根据表单名字识别表单类型
        /// </summary>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public SheetType GetSheetType(string sheetName)
        {
            // Rules are tried from top to bottom, so their order matters: "1.0" must come before
            // "1." because a name starting with "1.0" also starts with "1.". A name starting with
            // "1.2" falls to Income, and one starting with "4.3" falls to Unkonwn.
            if (sheetName.StartsWith("行政人员名单")) return SheetType.Employee;
            if (sheetName.StartsWith("业务中层")) return SheetType.ClinicEmployee;
            if (sheetName.StartsWith("1.0")) return SheetType.OtherIncome;
            if (sheetName.StartsWith("1.")) return SheetType.Income;
            if (sheetName.StartsWith("2.")) return SheetType.Expend;
            if (sheetName.StartsWith("3.")) return SheetType.Workload;
            if (sheetName.StartsWith("4.1")) return SheetType.DeptAccounting;
            if (sheetName.StartsWith("4.2")) return SheetType.SpecialUnit;
            return SheetType.Unkonwn;
        }
    }
}
