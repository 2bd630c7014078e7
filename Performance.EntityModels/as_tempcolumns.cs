/*
 * Maps a row of as_tempcolumns, which has the same ColumnName, AssessID, ParentID and Sort columns
 * as as_columns but no TempColumnID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("as_tempcolumns")]
    public class as_tempcolumns
    {
        [Key]
        public int ID { get; set; }
        public int? AssessID { get; set; }
        public int? ParentID { get; set; }
        public string ColumnName { get; set; }
        public int? Sort { get; set; }
    }
}
