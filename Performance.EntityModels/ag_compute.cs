/*
 * Maps a row of ag_compute: a RealGiveFee for one person, named by Department, WorkPost, JobNumber
 * and PersonName, under an AllotId and SecondId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_compute")]
    public class ag_compute
    {
        /// <summary>
        /// An int key with no other setting is treated by EF Core as database-generated, so leave
        /// it 0 when adding a row.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public int? AllotId { get; set; }
        public int? SecondId { get; set; }
        public string Department { get; set; }
        public string WorkPost { get; set; }
        public string JobNumber { get; set; }
        public string PersonName { get; set; }
        public decimal? RealGiveFee { get; set; }
    }
}
