/*
 * Maps a row of cof_singlefactor: a FactorValue for an ItemName within an AccountingUnit, labelled
 * by Type and TypeName. It has no AllotID, so its rows are not scoped by any allot id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_singlefactor")]
    public class cof_singlefactor
    {
        [Key]
        public int Id { get; set; }
        public int? Type { get; set; }
        public string TypeName { get; set; }
        public string AccountingUnit { get; set; }
        public string ItemName { get; set; }
        public decimal? FactorValue { get; set; }
    }
}
