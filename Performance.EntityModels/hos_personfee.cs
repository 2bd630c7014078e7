/*
 * Maps a row of hos_personfee: a PersonTime count and a decimal Fee for a HospitalId, Year, Month,
 * Source, DeptName and Category.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("hos_personfee")]
    public class hos_personfee
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// HospitalId, Year and Month are non-nullable ints, so EF Core makes their columns
        /// required, and new rows default them to 0 unless they are set.
        /// </summary>
        public int HospitalId { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public string Source { get; set; }
        public string DeptName { get; set; }
        public string Category { get; set; }
        public int? PersonTime { get; set; }
        public decimal? Fee { get; set; }
    }
}
