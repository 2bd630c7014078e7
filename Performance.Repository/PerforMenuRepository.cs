/*
 * Loads the menus a user can reach through the user's roles.
 */
using Microsoft.EntityFrameworkCore;
using Performance.EntityModels;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Repository {
    public class PerforMenuRepository : PerforRepository<sys_menu> {

        public PerforMenuRepository(PerformanceDbContext context) : base(context)
        {
        }

        public List<sys_menu>GetMenuList(int userid)
        {
            // Only menus with states=1 are returned. The query has no distinct, so a menu reached
            // through two roles appears twice.
            var sql = "select sm.* from sys_user_role sur join sys_role_menu srm on sur.roleid = srm.roleid\tjoin sys_menu sm on srm.menuid = sm.id where sur.userid=@userid and sm.states=1";
            return this.DapperQuery(sql, new
            {
                userid
            }).ToList();
        }
    }
}
