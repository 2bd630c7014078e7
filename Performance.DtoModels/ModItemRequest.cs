/*
 * Selects an item within a module by nullable ids.
 */
namespace Performance.DtoModels
{
    public class ModItemRequest
    {
        public int? ItemId { get; set; }
        public int? ModuleId { get; set; }
    }
}
