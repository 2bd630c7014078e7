/*
 * Returns a guarantee rule; AllotId and Priority are non-nullable here, unlike in the request, and
 * default to 0.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class GuaranteeResponse
    {
        public int AllotId { get; set; }
        public int Priority { get; set; }
        public List<GuaranItems> Source { get; set; }
        public string Target { get; set; }
        public int? UnitType { get; set; }
    }
}
