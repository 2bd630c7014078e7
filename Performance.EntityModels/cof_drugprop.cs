/*
 * Maps a row of cof_drugprop: a Value for the range MinRange to MaxRange under an AllotID. Whether
 * the bounds are inclusive is left to the code that reads them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_drugprop")]
    public class cof_drugprop
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public decimal? MaxRange { get; set; }
        public decimal? MinRange { get; set; }
        public decimal? Value { get; set; }
    }
}
