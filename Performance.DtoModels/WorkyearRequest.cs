/*
 * Carries an ID, an optional allot ID, a MinRange and MaxRange pair and a Value; every field
 * except ID is nullable.
 */
namespace Performance.DtoModels
{
    public class WorkyearRequest
    {
        public int? AllotID { get; set; }
        public int ID { get; set; }
        public decimal? MaxRange { get; set; }
        public decimal? MinRange { get; set; }
        public decimal? Value { get; set; }
    }
}
