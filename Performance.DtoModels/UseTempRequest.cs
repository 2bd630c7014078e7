/*
 * Groups a department, a unit type and several integer IDs and flags into one request; IsArchive
 * is an int, not a bool, and nothing here validates the values.
 */
namespace Performance.DtoModels
{
    public class UseTempRequest
    {
        public string Department { get; set; }
        public int HospitalId { get; set; }
        public int IsArchive { get; set; }
        public int SecondId { get; set; }
        public int TempId { get; set; }
        public string UnitType { get; set; }
    }
}
