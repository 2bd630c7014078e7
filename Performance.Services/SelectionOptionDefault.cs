/*
 * Turns a dropdown selection's comma-separated Content into title/value options and marks the one
 * equal to DefaultValue.
 */
using Performance.DtoModels;
using Performance.EntityModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    public class SelectionOptionDefault
    {
        /// <summary>
        /// Only Type 1 selections with Content yield options. Each comma item is "title|value", or
        /// a bare value used as both: "A|1,B" gives A/1 and B/B. Selected is 1 for the default
        /// value and 2 otherwise.
        /// </summary>
        public virtual List<TitleValue> GetOptions(rep_selection selection)
        {
            List<TitleValue> result = new List<TitleValue>();
            if (selection.Type != 1)//不是下拉选择框
            {
                return result;
            }
            if (string.IsNullOrEmpty(selection.Content))
            {
                return result;
            }
            result = selection.Content.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(t =>
            {
                string[] titlevalue = t.Split('|');
                string title = titlevalue[0];
                string value = titlevalue.Length > 1 ? titlevalue[1] : titlevalue[0];
                int selected = value == selection.DefaultValue ? 1 : 2;
                return new TitleValue(title, value, selected);
            }).ToList();
            return result;
        }
    }
}
