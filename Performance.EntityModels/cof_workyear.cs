/*
 * Maps a row of cof_workyear, with the same MinRange, MaxRange and Value shape as cof_drugprop,
 * under an AllotID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_workyear")]
    public class cof_workyear
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public decimal? MaxRange { get; set; }
        public decimal? MinRange { get; set; }
        public decimal? Value { get; set; }
    }
}
