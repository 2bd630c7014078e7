/*
 * Maps a row of cof_again: a decimal Value for a Department under an AllotID, labelled both by an
 * int Type and by a TypeName string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("cof_again")]
    public class cof_again
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public string Department { get; set; }
        public int? Type { get; set; }
        public string TypeName { get; set; }
        public decimal? Value { get; set; }
    }
}
