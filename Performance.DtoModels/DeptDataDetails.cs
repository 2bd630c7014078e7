/*
 * Groups a Pandect summary with a list of DetailDtos.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class DeptDataDetails
    {
        public List<DetailDtos> Detail { get; set; }
        public PerDataAccountBaisc Pandect { get; set; }
    }
}
