/*
 * Three optional numbers and a UnitType string. A null number means it was not set.
 */
namespace Performance.DtoModels
{
    public class AccountingUnit
    {
        public int? AccountingUnitCellNum { get; set; }
        public int? DeptCellNum { get; set; }
        public int? FactorRow { get; set; }
        public string UnitType { get; set; }
    }
}
