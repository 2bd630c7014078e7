/*
 * Builds a user's menu tree from the flat list the menu repository returns for that user, starting
 * from the entries whose ParentID is 0.
 */
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Repository;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{

    public class MenuService : IAutoInjection
    {
        private PerforMenuRepository _menuRepository;

        public MenuService(PerforMenuRepository menuRepository)
        {
            this._menuRepository = menuRepository;
            
        }

        public List<MenuResponse> GetMenuList(int userid)
        {
            var result = this._menuRepository.GetMenuList(userid);

            return RecursionFill(result,0);
        }

        /// <summary>
        /// Collects the children of parentId in Sort order and recurses on each child's ID. It
        /// returns null rather than an empty list when no entry has that parent, so leaves have
        /// null Children. Example: A(ID 1, parent 0) and B(ID 2, parent 1) give
        /// [A{Children:[B{Children:null}]}].
        /// </summary>
        private List<MenuResponse> RecursionFill(List<sys_menu> menuList, int parentId)
        {
            if (menuList.Any(t => t.ParentID == parentId))
            {
                List<MenuResponse> MenuResponse = new List<MenuResponse>();
                foreach (sys_menu item in menuList.Where(t => t.ParentID == parentId).OrderBy(t => t.Sort))
                {
                    var temp = AutoMapper.Mapper.Map<MenuResponse>(item);
                    temp.Children = RecursionFill(menuList, item.ID);
                    MenuResponse.Add(temp);
                }
                return MenuResponse;
            }
            else
            {
                return null;
            }
        }
    }
}
