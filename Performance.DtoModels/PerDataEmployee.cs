/*
 * Holds one hospital employee row as an IPerData entry, adding account type, fit-people reference
 * and ratio, and work time to the personal fields.
 */
using System;

namespace Performance.DtoModels
{
    public class PerDataEmployee : IPerData
    {
        public string AccountType { get; set; }
        public string AccountingUnit { get; set; }
        public decimal? Adjust { get; set; }
        public decimal? Attendance { get; set; }
        public string Department { get; set; }
        public string DoctorName { get; set; }
        public string FitPeople { get; set; }
        public decimal? FitPeopleRatio { get; set; }
        public string JobTitle { get; set; }
        public decimal? OthePerfor { get; set; }
        public string PersonnelNumber { get; set; }
        public decimal? PostCoefficient { get; set; }
        public decimal? Punishment { get; set; }
        public int RowNumber { get; set; }
        public decimal? ScoreAverageRate { get; set; }
        /// <summary>
        /// WorkTime is a nullable DateTime, so a row without a date keeps null rather than a
        /// default date.
        /// </summary>
        public DateTime? WorkTime { get; set; }
    }
}
