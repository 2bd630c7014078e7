/*
 * Maps a row of ag_temp, a TempName paired with a UnitType and an integer Id generated on insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_temp")]
    public class ag_temp
    {
        [Key]
        public int Id { get; set; }
        public string TempName { get; set; }
        public string UnitType { get; set; }
    }
}
