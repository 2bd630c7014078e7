/*
 * An AccoutingUnit name with non-nullable Factor and Prop decimals.
 */
namespace Performance.DtoModels
{
    public class CofDrugProp
    {
        public string AccoutingUnit { get; set; }
        public decimal Factor { get; set; }
        public decimal Prop { get; set; }
    }
}
