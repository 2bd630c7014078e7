/*
 * Request body that carries only AgainAllotID, checked by the Generate rule set.
 */
namespace Performance.DtoModels
{
    public class AgainAllotRequest
    {
        public int AgainAllotID { get; set; }
    }
}
