/*
 * Maps a row of ag_tempitem: a field entry under TempId with a decimal Sort and the int codes
 * Type, SourceType and IsBring.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_tempitem")]
    public class ag_tempitem
    {
        [Key]
        public int Id { get; set; }
        public int? TempId { get; set; }
        /// <summary>
        /// The names FiledId and FiledName map to columns of the same spelling, so queries and raw
        /// SQL must use it.
        /// </summary>
        public string FiledId { get; set; }
        public string FiledName { get; set; }
        public decimal? Sort { get; set; }
        public int? Type { get; set; }
        public int? SourceType { get; set; }
        public int? IsBring { get; set; }
    }
}
