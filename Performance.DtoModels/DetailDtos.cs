/*
 * An item total with its IncomeType and a list of DetailModule rows.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class DetailDtos
    {
        public decimal Amount { get; set; }
        public int IncomeType { get; set; }
        public string ItemName { get; set; }
        public List<DetailModule> Items { get; set; }
    }
}
