/*
 * Maps a row of ag_usetemp, which ties a HospitalId, Department and UnitType to a UseTempId; no
 * unique constraint on that combination is declared here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_usetemp")]
    public class ag_usetemp
    {
        [Key]
        public int Id { get; set; }
        public int? HospitalId { get; set; }
        public string Department { get; set; }
        public string UnitType { get; set; }
        public int? UseTempId { get; set; }
    }
}
