/*
 * Repository for cof_director that also runs bulk SQL against allocation data. DeleteData and
 * DelAgain build one batch of delete statements over fixed table lists, keyed by an allocation id
 * or a second-allocation id, and send it in a single Execute call. SupplementaryData adds missing
 * charge types to cof_drugtype for one allocation.
 */
using System.Collections.Generic;
using System.Linq;
using Performance.EntityModels;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using Dapper;

namespace Performance.Repository {
    public class PerforCofdirectorRepository : PerforRepository<cof_director> {

        public PerforCofdirectorRepository(PerformanceDbContext context) : base(context)
        {
        }

        /// <summary>
        /// Table names are fixed literals, so only allotId reaches the database, and it goes as a
        /// parameter.
        /// </summary>
        public int DeleteData(int allotId) {

            var list = new List<string>();
            list.Add("im_accountbasic");
            list.Add("im_data");
            list.Add("im_employee");
            list.Add("im_employee_clinic");
            list.Add("im_header");
            list.Add("im_specialunit");
            list.Add("per_sheet");
            list.Add("res_account");
            list.Add("res_accountdoctor");
            list.Add("res_accountnurse");
            list.Add("res_baiscnorm");
            list.Add("res_compute");
            list.Add("res_specialunit");
            list.Add("log_check");
            list.Add("log_dbug");

            var sql = "";
            list.ForEach(t => {
                // For "im_data" this appends "delete from im_data where allotid=@allotId;".
                sql += $"delete from {t} where allotid=@allotId;";
            });

            // The anonymous property name allotId must match @allotId in every statement.
            return Execute(sql,new {
                allotId
            });
        }
        public int DelAgain(int againid)
        {
            var list = new List<string>();
            list.Add("ag_data");
            list.Add("ag_employee");
            list.Add("ag_header");
            list.Add("ag_againsituation");

            var sql = "";
            list.ForEach(t =>
            {
                // These tables are keyed by againallotid, not allotid.
                sql += $"delete from {t} where againallotid=@againid;";
            });

            return Execute(sql, new
            {
                againid
            });
        }
        public int SupplementaryData(int allotid) {
            var connection = context.Database.GetDbConnection();
            {
                // Each distinct im_data typename from sheets of type 3 in the allocation that is
                // not yet a charge gets inserted. Because of the inner join to cof_drugtype,
                // nothing is inserted unless the allocation already has at least one cof_drugtype
                // row.
                var script = @"insert into cof_drugtype(allotid,charge) select 
distinct @allotid allotid,typename charge
from per_sheet sheet 
	inner join im_data im on sheet.id = im.sheetid 
	inner join cof_drugtype dtype on sheet.allotid = dtype.allotid 
		and im.typename != dtype.charge
where sheet.allotid = @allotid and sheet.sheettype = 3 and im.typename not in 
	(select charge from cof_drugtype where allotid = @allotid)";
                
                // The timeout is 60*60 = 3600 seconds, one hour.
                return connection.Execute(script,new {allotid},commandTimeout:60 * 60);
            }
        }
    }
}
