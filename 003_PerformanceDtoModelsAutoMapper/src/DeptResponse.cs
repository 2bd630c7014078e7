namespace Performance.DtoModels
{
    public class DeptResponse
    {
        public string UnitName { get; set; }
        public int? UnitType { get; set; }
    }
}
