/*
 * Sends a list of mod_item entities together with a nullable module id.
 */
using System.Collections.Generic;
using Performance.EntityModels;

namespace Performance.DtoModels
{
    public class ItemListRequest
    {
        public List<mod_item> Items { get; set; }
        public int? ModuleId { get; set; }
    }
}
