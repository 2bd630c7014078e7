/*
 * Maps a row of ag_workload: an ItemId and ItemName for a HospitalId, Department and UnitType,
 * with a decimal FactorValue and Sort.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_workload")]
    public class ag_workload
    {
        [Key]
        public int Id { get; set; }
        public int? HospitalId { get; set; }
        public string Department { get; set; }
        public string UnitType { get; set; }
        /// <summary>
        /// ItemId is a string, not an int, so it is matched as text.
        /// </summary>
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public decimal? FactorValue { get; set; }
        public decimal? Sort { get; set; }
    }
}
