/*
 * Maps a row of as_tempassess, holding only an AssessName and its generated integer ID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("as_tempassess")]
    public class as_tempassess
    {
        [Key]
        public int ID { get; set; }
        public string AssessName { get; set; }
    }
}
