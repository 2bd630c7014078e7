/*
 * Maps one row of the ag_againsituation table, holding decimal amount columns tied to an AllotID
 * and AgainAllotID pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_againsituation")]
    public class ag_againsituation
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public int? AgainAllotID { get; set; }
        public decimal? NightShift { get; set; }
        public decimal? DepartmentTotal { get; set; }
        public decimal? BossPerfor { get; set; }
        public decimal? Award { get; set; }
        public decimal? Allowance { get; set; }
        public decimal? AllotPerfor { get; set; }
        public decimal? JobPerfor { get; set; }
        public decimal? WorkloadPerfor { get; set; }
        /// <summary>
        /// AlonePerfor is the only non-nullable amount here, so EF Core treats its column as
        /// required, a NULL read from the database into it fails, and new rows get 0 unless it is
        /// set.
        /// </summary>
        public decimal AlonePerfor { get; set; }
        public decimal? Attendance { get; set; }
        public decimal? DepartmentFactorAvg { get; set; }
    }
}
