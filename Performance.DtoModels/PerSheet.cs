/*
 * Pairs a sheet's name, module name and type with its header cells and its rows of any IPerData
 * kind.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    /// <summary>
    /// 工作簿中的一个 Sheet
    /// </summary>
    public class PerSheet
    {
        public PerSheet()
        {
        }

        /// <summary>
        /// Stores the given lists as they are; the parameterless constructor leaves both lists
        /// null.
        /// </summary>
        public PerSheet(string sheetName, string moduleName, SheetType sheetType, List<PerHeader> perHeader, List<IPerData> perData)
        {
            SheetName = sheetName;
            ModuleName = moduleName;
            SheetType = sheetType;
            PerHeader = perHeader;
            PerData = perData;
        }

        public string SheetName { get; set; }
        public string ModuleName { get; set; }
        public SheetType SheetType { get; set; }
        public List<PerHeader> PerHeader { get; set; }
        public List<IPerData> PerData { get; set; }
    }
}
