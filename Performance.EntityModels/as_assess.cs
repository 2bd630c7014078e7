/*
 * Maps a row of as_assess, an AssessName under an AllotID, with an integer ID generated on insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("as_assess")]
    public class as_assess
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public string AssessName { get; set; }
    }
}
