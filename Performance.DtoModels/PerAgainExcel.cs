/*
 * Groups the header, data cells and employee rows of one second-allocation sheet.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class PerAgainExcel
    {
        public List<PerAgainData> AgainData { get; set; }
        public List<PerAgainEmployee> AgainEmployee { get; set; }
        public PerHeader Header { get; set; }
    }
}
