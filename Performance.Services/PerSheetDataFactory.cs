/*
 * Maps a SheetType to an IPerSheetDataRead reader and creates a fresh instance on every call.
 */
using Performance.DtoModels;

namespace Performance.Services
{
    /// <summary>
    /// 模板数据工厂
    /// </summary>
    public class PerSheetDataFactory
    {
        /// <summary>
        /// 获取表数据抽象类型实例 
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="isnew"></param>
        /// <returns></returns>
        public static IPerSheetDataRead GetDataRead(SheetType sheetType ,bool isnew=false)
        {
            IPerSheetDataRead result = null;

            switch (sheetType)
            {
                case SheetType.Employee: result = new PerSheetDataReadEmployee(); break;
                case SheetType.ClinicEmployee: result = new PerSheetDataReadClinicEmployee(); break;//业务中层
                // isnew affects only Income sheets; every other type maps to the same reader
                // whatever its value.
                case SheetType.Income: if(isnew) { result = new PerSheetDataReadBillIncome(); } else { result = new PerSheetDataReadIncome(); } break;

                case SheetType.OtherIncome: result = new PerSheetDataReadOtherIncome(); break;
                case SheetType.Expend: result = new PerSheetDataReadExpend(); break;
                case SheetType.Workload: result = new PerSheetDataReadWorkload(); break;
                case SheetType.DeptAccounting: result = new PerSheetDataReadDeptAccounting(); break;
                case SheetType.SpecialUnit: result = new PerSheetDataReadSpecialUnit(); break;

                case SheetType.SpecialAccounting: result = new PerSheetDataReadDeptAccountingSpecial(); break;//特殊科室
                // Any type not listed, such as Unkonwn, leaves result null, so the caller gets
                // null back.
                default:
                    break;
            }

            return result;
        }

    }
}
