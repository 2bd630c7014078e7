/*
 * A timestamp, a user id and name, and an optional decimal value.
 */
using System;

namespace Performance.DtoModels
{
    public class ChangeLog
    {
        public DateTime date { get; set; }
        public int uid { get; set; }
        public string user { get; set; }
        public decimal? value { get; set; }
    }
}
