/*
 * Maps one row of im_accountbasic for a Department under an AllotID and SheetID, naming separate
 * DoctorAccountingUnit and NurseAccountingUnit values. The doctor and nurse column groups mirror
 * each other: head counts, basic and slope factors, scale, effic, grant, two other-perfor amounts,
 * extra, scoring average and adjust factor. Every column but ID is nullable, so a blank value in
 * either group stays null rather than 0.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    [Table("im_accountbasic")]
    public class im_accountbasic
    {
        [Key]
        public int ID { get; set; }
        public int? AllotID { get; set; }
        public int? SheetID { get; set; }
        public int? UnitType { get; set; }
        public string DoctorAccountingUnit { get; set; }
        public string NurseAccountingUnit { get; set; }
        public string Department { get; set; }
        /// <summary>
        /// IncludeAvgCalculate and MinimumReference are strings rather than flags or numbers, so
        /// their values are compared as text.
        /// </summary>
        public string IncludeAvgCalculate { get; set; }
        public decimal? PermanentStaff { get; set; }
        public decimal? DoctorDirectorNumber { get; set; }
        public decimal? DoctorNumber { get; set; }
        public decimal? DoctorBasicFactor { get; set; }
        public decimal? DoctorSlopeFactor { get; set; }
        public decimal? DoctorScale { get; set; }
        public decimal? DoctorEffic { get; set; }
        public decimal? DoctorGrant { get; set; }
        public decimal? DoctorOtherPerfor1 { get; set; }
        public decimal? DoctorOtherPerfor2 { get; set; }
        public decimal? DoctorExtra { get; set; }
        public decimal? DoctorScoringAverage { get; set; }
        public decimal? DoctorAdjustFactor { get; set; }
        public string MinimumReference { get; set; }
        public decimal? MinimumFactor { get; set; }
        public decimal? NurseHeadNumber { get; set; }
        public decimal? NurseNumber { get; set; }
        public decimal? NurseBasicFactor { get; set; }
        public decimal? NurseSlopeFactor { get; set; }
        public decimal? NurseScale { get; set; }
        public decimal? NurseEffic { get; set; }
        public decimal? NurseGrant { get; set; }
        public decimal? NurseOtherPerfor1 { get; set; }
        public decimal? NurseOtherPerfor2 { get; set; }
        public decimal? NurseExtra { get; set; }
        public decimal? NurseScoringAverage { get; set; }
        public decimal? NurseAdjustFactor { get; set; }
        /// <summary>
        /// WorkSlopeFactor belongs to neither group and carries no Doctor or Nurse prefix.
        /// </summary>
        public decimal? WorkSlopeFactor { get; set; }
    }
}
