/*
 * Per-employee input figures. Identity and unit fields are strings, every numeric factor is
 * decimal? so a blank stays null, and WorkTime is DateTime?. Most of these fields share their name
 * and type with ComputeResult.
 */
using System;

namespace Performance.DtoModels
{
    public class ComputeEmployee
    {
        public string AccountType { get; set; }
        public string AccountingUnit { get; set; }
        public decimal? Adjust { get; set; }
        public decimal? Attendance { get; set; }
        public decimal? Basics { get; set; }
        public string DoctorName { get; set; }
        public decimal? Efficiency { get; set; }
        public string FitPeople { get; set; }
        public decimal? FitPeopleRatio { get; set; }
        public string JobNumber { get; set; }
        public string JobTitle { get; set; }
        public decimal? Management { get; set; }
        public decimal? OtherPerfor { get; set; }
        public decimal? PostCoefficient { get; set; }
        public decimal? Punishment { get; set; }
        public decimal? Scale { get; set; }
        public decimal? ScoreAverageRate { get; set; }
        public string UnitType { get; set; }
        public DateTime? WorkTime { get; set; }
    }
}
