/*
 * Maps a row of cof_director: a decimal Value for a Department, TypeName and JobTitle under an
 * AllotID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_director")]
    public class cof_director
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public string Department { get; set; }
        public string TypeName { get; set; }
        public string JobTitle { get; set; }
        public decimal? Value { get; set; }
    }
}
