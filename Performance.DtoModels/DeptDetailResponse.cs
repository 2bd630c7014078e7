/*
 * A Pandect summary plus separate Economic and Workload lists of DeptDetail items.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class DeptDetailResponse
    {
        public List<DeptDetail> Economic { get; set; }
        public PerDataAccountBaisc Pandect { get; set; }
        public List<DeptDetail> Workload { get; set; }
    }
}
