/*
 * Returns one page of TitleValue rows with page number, page size and total count.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class ModFeeResponse
    {
        public List<TitleValue> Data { get; set; }
        public int PageNum { get; set; }
        public int PageSize { get; set; }
        public int Total { get; set; }
    }
}
