/*
 * Runs a SQL script on a given connection and flattens its result into cells. Each column of each
 * row becomes one CustomExecute, tagged with a zero-based row index and the column name.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Dapper;
using Performance.EntityModels;

namespace Performance.Repository
{
    public class PerforExtractRepository : PerforRepository<sys_extract>
    {
        public PerforExtractRepository(PerformanceDbContext context) : base(context)
        {
        }

        public List<CustomExecute> ExecuteScript(IDbConnection connection, string sql, string param)
        {
            var data = new List<CustomExecute>();
       

            // The connection is disposed when the method ends, so the caller cannot reuse it.
            using (connection)
            {
                // The timeout is 24*60*60 = 86400 seconds.
                using var reader = connection.ExecuteReader(sql, param, null, 24 * 60 * 60);
                // With 2 rows of 3 columns the result holds 6 cells, whose RowNumber values are
                // 0,0,0,1,1,1.
                int rowNumber = 0;

                while (reader.Read())
                {

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var name = reader.GetName(i);

                        // Read by position, so a repeated column name keeps each column's own value.
                        var val = reader[i];

                        data.Add(new CustomExecute()
                        {
                            RowNumber = rowNumber,
                            ColumnName = name,
                            Value = val,
                        });
                    }

                    rowNumber++;
                }
            }

            return data;
        }
    }

    /// <summary>
    /// One result cell. Value is DBNull.Value when the database returned NULL.
    /// </summary>
    public class CustomExecute
    {
        public int RowNumber { get; set; }
        public string ColumnName { get; set; }
        public object Value { get; set; }
    }

}
