/*
 * Carries a hospital ID with a list of mod_special entity rows; the list stays null unless set.
 */
using Performance.EntityModels;
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class SpecialListRequest
    {
        public int HospitalId { get; set; }
        public List<mod_special> Items { get; set; }
    }
}
