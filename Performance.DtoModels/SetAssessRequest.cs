/*
 * Carries an allot ID, an assess ID and a list of department names, which stays null unless set.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class SetAssessRequest
    {
        public int AllotID { get; set; }
        public int AssessID { get; set; }
        public List<string> Department { get; set; }
    }
}
