/*
 * Maps a row of ag_data: a decimal CellValue placed by RowNumber and TypeName under an AllotID and
 * AgainAllotID, with a FactorValue and text columns beside it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_data")]
    public class ag_data
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public int? AgainAllotID { get; set; }
        public int? RowNumber { get; set; }
        public string TypeName { get; set; }
        public decimal? CellValue { get; set; }
        /// <summary>
        /// IsTotal and IsFactor are nullable ints rather than bools, so code must compare them to
        /// numbers, and null is a third state distinct from 0.
        /// </summary>
        public int? IsTotal { get; set; }
        public int? IsFactor { get; set; }
        public decimal? FactorValue { get; set; }
        public string Annotation { get; set; }
        public string Remark { get; set; }
        public string SignID { get; set; }
    }
}
