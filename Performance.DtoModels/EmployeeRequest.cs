/*
 * Employee fields sent in a request: identity and unit strings, nullable numeric factors and a
 * non-nullable AllotID. Unlike ComputeEmployee, WorkTime is a plain string here, so it must be
 * parsed before it can be used as a date.
 */
namespace Performance.DtoModels
{
    public class EmployeeRequest
    {
        public string AccountType { get; set; }
        public string AccountingUnit { get; set; }
        public decimal? Adjust { get; set; }
        public int AllotID { get; set; }
        public decimal? Attendance { get; set; }
        public string Department { get; set; }
        public string DoctorName { get; set; }
        public string FitPeople { get; set; }
        public decimal? Grant { get; set; }
        public int ID { get; set; }
        public string JobTitle { get; set; }
        public decimal? OtherPerfor { get; set; }
        /// <summary>
        /// PeopleNumber is the only int? here. The other counts and amounts are decimal?.
        /// </summary>
        public int? PeopleNumber { get; set; }
        public decimal? PostCoefficient { get; set; }
        public decimal? Punishment { get; set; }
        public decimal? ScoreAverageRate { get; set; }
        public string WorkTime { get; set; }
        public decimal? Workload { get; set; }
    }
}
