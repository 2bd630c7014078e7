/*
 * Holds a row number and its cells; the constructor starts Data as an empty list, so cells can be
 * added right away.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class Row
    {
        public Row(int rownumber)
        {
            RowNumber = rownumber;
            Data = new List<Cell>();
        }

        public int RowNumber { get; set; }
        public List<Cell> Data { get; set; }
    }
}
