/*
 * Describes a template by name and unit type, and whether it is selected.
 */
namespace Performance.DtoModels
{
    public class SecondTempResponse
    {
        public int Id { get; set; }
        public bool IsSelected { get; set; }
        public string TempName { get; set; }
        public string UnitType { get; set; }
    }
}
