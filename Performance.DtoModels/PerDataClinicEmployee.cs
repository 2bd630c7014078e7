/*
 * Holds one clinical employee row as an IPerData entry: unit, department, doctor name, personnel
 * number and job title, with nullable efficiency, scale, management, basics, post coefficient,
 * attendance, adjustments and other performance values.
 */
namespace Performance.DtoModels
{
    public class PerDataClinicEmployee : IPerData
    {
        public string AccountingUnit { get; set; }
        public decimal? Adjust { get; set; }
        public decimal? Attendance { get; set; }
        public decimal? Basics { get; set; }
        public string Department { get; set; }
        public string DoctorName { get; set; }
        public decimal? Efficiency { get; set; }
        public string JobTitle { get; set; }
        public decimal? Management { get; set; }
        public decimal? OthePerfor { get; set; }
        public string PersonnelNumber { get; set; }
        public decimal? PostCoefficient { get; set; }
        public decimal? Punishment { get; set; }
        /// <summary>
        /// RowNumber is the only non-nullable numeric member, so it defaults to 0 when unset.
        /// </summary>
        public int RowNumber { get; set; }
        public decimal? Scale { get; set; }
        public decimal? ScoreAverageRate { get; set; }
        public string UnitType { get; set; }
    }
}
