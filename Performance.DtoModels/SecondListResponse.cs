/*
 * Lists a second-allocation entry with its batch, year, month, department, unit type, real fee,
 * status and archive flag. IsArchive is a non-nullable int, so it reads 0 when unset.
 */
namespace Performance.DtoModels
{
    public class SecondListResponse
    {
        public int? AllotId { get; set; }
        public string Department { get; set; }
        public int Id { get; set; }
        public int IsArchive { get; set; }
        public int? Month { get; set; }
        public decimal? RealGiveFee { get; set; }
        public string Remark { get; set; }
        public int? Status { get; set; }
        public string UnitType { get; set; }
        public int? Year { get; set; }
    }
}
