/*
 * Maps a row of ag_secondallot for an AllotId, UnitType, Department, Year and Month. It refers to
 * another record through UseTempId and holds RealGiveFee together with Status, SubmitType and the
 * submit and audit details.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("ag_secondallot")]
    public class ag_secondallot
    {
        [Key]
        public int Id { get; set; }
        public int? AllotId { get; set; }
        public int? UseTempId { get; set; }
        public string UnitType { get; set; }
        public int? Year { get; set; }
        public int? Month { get; set; }
        public string Department { get; set; }
        public decimal? RealGiveFee { get; set; }
        public int? Status { get; set; }
        public int? SubmitType { get; set; }
        /// <summary>
        /// DateTime stores no offset, so writers and readers of SubmitTime and AuditTime must agree
        /// on local or UTC; AuditUser holds a user id as a plain int.
        /// </summary>
        public DateTime? SubmitTime { get; set; }
        public DateTime? AuditTime { get; set; }
        public int? AuditUser { get; set; }
        public string Remark { get; set; }
    }
}
