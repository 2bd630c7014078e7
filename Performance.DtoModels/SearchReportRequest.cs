/*
 * Asks for one report of a hospital within a group, with the chosen selection values.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class SearchReportRequest
    {
        public int GroupId { get; set; }
        public int HospitalId { get; set; }
        public int ReportId { get; set; }
        public List<SelectionValues> Values { get; set; }
    }
}
