/*
 * Maps a row of ag_header: a text CellValue under an AllotID and AgainAllotID, positioned by
 * PointRow and PointCell, with merge data in IsMerge, MergeRow and MergeCell.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_header")]
    public class ag_header
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public int? AgainAllotID { get; set; }
        /// <summary>
        /// ParentID is a plain nullable int with no navigation property, so any parent-child
        /// structure must be rebuilt by matching ParentID to ID in queries or in memory.
        /// </summary>
        public int? ParentID { get; set; }
        public int? PointRow { get; set; }
        public int? PointCell { get; set; }
        public int? IsMerge { get; set; }
        public int? MergeRow { get; set; }
        public int? MergeCell { get; set; }
        public string CellValue { get; set; }
        public string SignID { get; set; }
        public int? IsTotal { get; set; }
    }
}
