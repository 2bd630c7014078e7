/*
 * Maps a row of as_columns: a ColumnName under an AssessID with an int Sort. ParentID and
 * TempColumnID are plain int references, so the caller resolves those links.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("as_columns")]
    public class as_columns
    {
        [Key]
        public int ID { get; set; }
        public int? AssessID { get; set; }
        public int? ParentID { get; set; }
        public string ColumnName { get; set; }
        public int? TempColumnID { get; set; }
        public int? Sort { get; set; }
    }
}
