/*
 * Computed row for one employee. It repeats ComputeEmployee's inputs and adds headcounts, averages
 * and fee amounts. Every number is decimal?, so a value that was never produced stays null.
 * WorkTime is DateTime?, and WorkYear is kept as a separate decimal.
 */
using System;

namespace Performance.DtoModels
{
    public class ComputeResult
    {
        public string AccountType { get; set; }
        public string AccountingUnit { get; set; }
        public decimal? Adjust { get; set; }
        public decimal? Attendance { get; set; }
        public decimal? Avg { get; set; }
        public decimal? BaiscNormPerforTotal { get; set; }
        public decimal? BaiscNormValue { get; set; }
        public decimal? Efficiency { get; set; }
        public string EmployeeName { get; set; }
        public string FitPeople { get; set; }
        public decimal? GiveFee { get; set; }
        public decimal? Grant { get; set; }
        public string JobNumber { get; set; }
        public string JobTitle { get; set; }
        public decimal? ManagerNumber { get; set; }
        public decimal? MedicalNumber { get; set; }
        public decimal? Number { get; set; }
        public decimal? OtherPerfor { get; set; }
        public decimal? PerforSumFee { get; set; }
        public decimal? PerforTotal { get; set; }
        public decimal? PermanentStaff { get; set; }
        public decimal? PostCoefficient { get; set; }
        public decimal? Punishment { get; set; }
        /// <summary>
        /// RealGiveFee also appears as decimal? in ComputeResponse and ComputerRequest.
        /// </summary>
        public decimal? RealGiveFee { get; set; }
        public string Remark { get; set; }
        public decimal? Scale { get; set; }
        public decimal? ScoreAverageRate { get; set; }
        public decimal? ShouldGiveFee { get; set; }
        public string UnitType { get; set; }
        public DateTime? WorkTime { get; set; }
        public decimal? WorkYear { get; set; }
    }
}
