/*
 * Maps a row of ag_othersource: a WorkNumber, Name, Department, WorkPost and decimal Amount under
 * a SecondId. Unlike the other ag_ tables here, it has no allot id column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_othersource")]
    public class ag_othersource
    {
        [Key]
        public int Id { get; set; }
        public int? SecondId { get; set; }
        public string WorkNumber { get; set; }
        public string Name { get; set; }
        public string Department { get; set; }
        public string WorkPost { get; set; }
        public decimal? Amount { get; set; }
    }
}
