/*
 * Represents a menu node. Children holds nested MenuResponse nodes, so a full menu is a tree whose
 * links are also recorded by ParentID.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class MenuResponse
    {
        public List<MenuResponse> Children { get; set; }
        public int MenuID { get; set; }
        public string MenuName { get; set; }
        public string MenuUrl { get; set; }
        public int ParentID { get; set; }
        public int? Sort { get; set; }
    }
}
