/*
 * Holds a sheet name with header rows and data rows; the constructor creates both lists empty, so
 * callers can add to them without null checks.
 */
using System.Collections.Generic;

namespace Performance.DtoModels
{
    public class SheetExportResponse
    {
        public SheetExportResponse(string sheetName)
        {
            SheetName = sheetName;
            Header = new List<Row>();
            Row = new List<Row>();
        }

        public string SheetName { get; set; }
        public List<Row> Header { get; set; }
        public List<Row> Row { get; set; }
    }
}
