using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class MenuResponse
    {
        public List<MenuResponse> Children { get; set; }
        public int MenuID { get; set; }
    }
}
