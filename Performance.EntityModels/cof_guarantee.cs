/*
 * Maps a row of cof_guarantee: a Target and Source pair with an int Priority under an AllotId.
 * UnitType is an int here but a string in the ag_ tables, so values from the two cannot be
 * compared directly.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_guarantee")]
    public class cof_guarantee
    {
        [Key]
        public int Id { get; set; }
        public int? AllotId { get; set; }
        public int? Priority { get; set; }
        public int? UnitType { get; set; }
        public string Target { get; set; }
        public string Source { get; set; }
    }
}
