/*
 * Maps a row of cof_check, a CellName with an int Type code. It has no AllotID, so its rows are
 * not scoped by any allot id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_check")]
    public class cof_check
    {
        [Key]
        public int ID { get; set; }
        public int? Type { get; set; }
        public string CellName { get; set; }
    }
}
