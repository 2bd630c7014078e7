/*
 * Writes one log_dbug row for an allocation and saves it at once.
 */
using System;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Performance.EntityModels;

namespace Performance.Repository {
    public class PerforLogdbugRepository : PerforRepository<log_dbug> {

        public PerforLogdbugRepository(PerformanceDbContext context) : base(context)
        {
        }

        public bool Add(int allotId,string title,string message,int level) {

            // CreateTime is the server's local time. base.Add calls SaveChanges, so the row is
            // committed before this returns.
            return base.Add(new log_dbug {
                AllotID = allotId,
                CreateTime = DateTime.Now,
                Title = title,
                Message = message,
                Level = level,
            });

        }
    }
}
