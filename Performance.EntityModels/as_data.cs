/*
 * Maps a row of as_data: one Department's RowData under an AllotID and AssessID. RowData is a
 * single text column, so its inner format is set by whatever code writes it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("as_data")]
    public class as_data
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public int? AssessID { get; set; }
        public string Department { get; set; }
        public string RowData { get; set; }
    }
}
