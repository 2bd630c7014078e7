/*
 * Pairs the table's header items with its body items.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class SecondResponse
    {
        public List<BodyItem> BodyItems { get; set; }
        public List<HeadItem> HeadItems { get; set; }
    }
}
