/*
 * Dapper reads over im_data that return distinct accounting unit, department and unit type
 * combinations. One covers a hospital's allocations for a sheet type and a list of departments;
 * the other covers each sheet of one allocation.
 */
using Microsoft.EntityFrameworkCore;
using Performance.EntityModels;
using System.Collections.Generic;
using Dapper;
using System.Linq;

namespace Performance.Repository {
    public class PerforImdataRepository : PerforRepository<im_data> {
        public PerforImdataRepository(PerformanceDbContext context) : base(context)
        {
        }

        public IEnumerable<im_data> GetAccountingUnit(int hospitalid,int sheettype,List<string> deptList)
        {
            // Dapper expands "in @deptList" into one parameter per list item, and an empty list
            // matches no rows.
            var sql = @"select distinct im.accountingUnit,im.department,im.unittype from im_data im inner join per_allot allot on im.AllotID = allot.ID inner join per_sheet sheet on im.SheetID = sheet.ID where allot.hospitalid = @hospitalid and sheet.sheettype = @sheettype and im.department in @deptList";

            // Only three columns are selected, so the other im_data properties keep their
            // defaults. The timeout is 300000 seconds.
            return this.DapperQuery(sql,new {
                hospitalid,
                sheettype,
                deptList
            },300000);
        }

        public IEnumerable<AccountUnitEntity> GetAccountUnit(int allotId)
        {
            var sql = @"select distinct SheetName,AccountingUnit,Department,UnitType from per_sheet st join im_data dt on st.ID = dt.SheetID where st.AllotID = @allotId";

            // Maps to AccountUnitEntity rather than im_data so that SheetName from per_sheet can
            // be carried along.
            return this.DapperQuery<AccountUnitEntity>(sql,new {
                allotId
            }, 300000);
        }
    }
}
