/*
 * Maps a row of cof_workitem, a single Item string under an AllotID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_workitem")]
    public class cof_workitem
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public string Item { get; set; }
    }
}
