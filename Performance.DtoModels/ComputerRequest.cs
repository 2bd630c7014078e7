/*
 * Carries a ComputeId with an optional RealGiveFee.
 */
namespace Performance.DtoModels
{
    public class ComputerRequest
    {
        public int ComputeId { get; set; }
        public decimal? RealGiveFee { get; set; }
    }
}
