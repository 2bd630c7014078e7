/*
 * Maps a row of ag_itemvalue: a text Value tagged with an int SourceType under an AllotId and
 * SecondId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_itemvalue")]
    public class ag_itemvalue
    {
        [Key]
        public int Id { get; set; }
        public int? AllotId { get; set; }
        public int? SecondId { get; set; }
        public int? SourceType { get; set; }
        public string Value { get; set; }
    }
}
