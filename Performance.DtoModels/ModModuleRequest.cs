/*
 * Carries module filters and edits: hospital, config, extract, module and sheet type ids, plus a
 * list of execute types. PageNum and PageSize are non-nullable and default to 0.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class ModModuleRequest
    {
        public int? ConfigId { get; set; }
        public string Description { get; set; }
        public List<int> ExecuteType { get; set; }
        public int? ExtractId { get; set; }
        public int? HospitalId { get; set; }
        public int? ModuleId { get; set; }
        public string ModuleName { get; set; }
        public int PageNum { get; set; }
        public int PageSize { get; set; }
        public int? SheetType { get; set; }
    }
}
