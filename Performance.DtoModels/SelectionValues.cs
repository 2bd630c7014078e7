/*
 * Pairs a title with a list of string values; Values stays null until set.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class SelectionValues
    {
        public string Title { get; set; }
        public List<string> Values { get; set; }
    }
}
