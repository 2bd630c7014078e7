/*
 * Maps a row of ag_fixatitem: an ItemName with a text ItemValue, a decimal FactorValue and Sort,
 * under an AllotId, SecondId and UnitType.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_fixatitem")]
    public class ag_fixatitem
    {
        [Key]
        public int ID { get; set; }
        public int? AllotId { get; set; }
        public int? SecondId { get; set; }
        public string UnitType { get; set; }
        public int? RowNumber { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// ItemValue is stored as text, so any numeric use needs parsing and has to deal with
        /// content that is not a number.
        /// </summary>
        public string ItemValue { get; set; }
        public decimal? FactorValue { get; set; }
        public decimal? Sort { get; set; }
        public int? Type { get; set; }
        public int? SourceType { get; set; }
    }
}
