/*
 * A subclass whose GetOptions defers to the base parsing, so it gives the same options as
 * SelectionOptionDefault.
 */
using Performance.EntityModels;
using System.Collections.Generic;

namespace Performance.Services
{
    public class SelectionOptionDynamic : SelectionOptionDefault
    {
        public override List<DtoModels.TitleValue> GetOptions(rep_selection selection)
        {
            return base.GetOptions(selection);
        }
    }
}
