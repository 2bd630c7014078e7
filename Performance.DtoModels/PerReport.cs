/*
 * Holds one report point as X and Y labels with a decimal value.
 */
namespace Performance.DtoModels
{
    public class PerReport
    {
        public decimal Value { get; set; }
        public string X { get; set; }
        public string Y { get; set; }
    }
}
