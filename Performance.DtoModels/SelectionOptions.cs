/*
 * Builds a report filter from a rep_selection entity. The constructor copies its id, title, sort,
 * input name and type, required flag, load settings, default and state. Options is filled
 * separately with TitleValue choices.
 */
using Performance.EntityModels;
using System.Collections.Generic;

namespace Performance.DtoModels
{
    /// <summary>
    /// 报表筛选条件及其选项
    /// </summary>
    public class SelectionOptions
    {
        /// <summary>
        /// A null selection throws on the first property read; Options is left null until it is
        /// assigned.
        /// </summary>
        public SelectionOptions(rep_selection selection)
        {
            SelectionID = selection.ID;
            Title = selection.Title;
            Sort = selection.Sort;
            InputName = selection.InputName;
            InputType = selection.InputType;
            Required = selection.Required;
            LoadType = selection.LoadType;
            LoadParent = selection.LoadParent;
            DefaultType = selection.DefaultType;
            DefaultValue = selection.DefaultValue;
            State = selection.State;
        }

        public int SelectionID { get; set; }
        public string Title { get; set; }
        public decimal? Sort { get; set; }
        public string InputName { get; set; }
        public string InputType { get; set; }
        public int? Required { get; set; }
        /// <summary>
        /// LoadType is a non-nullable int, while Required, DefaultType and State remain nullable
        /// and can carry null through from the entity.
        /// </summary>
        public int LoadType { get; set; }
        public string LoadParent { get; set; }
        public int? DefaultType { get; set; }
        public string DefaultValue { get; set; }
        public int? State { get; set; }
        public List<TitleValue> Options { get; set; }
    }
}
