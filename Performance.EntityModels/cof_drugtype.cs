/*
 * Maps a row of cof_drugtype, pairing a Charge string with a ChargeType string under an AllotID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_drugtype")]
    public class cof_drugtype
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public string Charge { get; set; }
        public string ChargeType { get; set; }
    }
}
