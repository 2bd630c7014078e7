/*
 * Repository for per_allot that updates an allocation's state and runs configured import scripts.
 * ImportData runs the config's ImportScript on the context connection, then replaces target rows
 * inside one transaction: it runs DeleteScript, then inserts each row under column names taken
 * from the first row. UpdateData runs ImportScript as a plain command.
 */
using System.Collections.Generic;
using Performance.EntityModels;
using Microsoft.EntityFrameworkCore;
using System.Data;
using Dapper;
using System.Linq;
using System.Data.Common;

namespace Performance.Repository
{

    public class PerforPerallotRepository : PerforRepository<per_allot>
    {
        public PerforPerallotRepository(PerformanceDbContext context) : base(context)
        {
        }

        public bool UpdateAllotStates(int allotId, int states, string remark)
        {

            // The row is loaded and then saved through Update, which calls SaveChanges at once.
            var perallot = GetEntity(t => t.ID == allotId);

            perallot.States = states;
            perallot.Remark = remark;

            return this.Update(perallot);
        }
        #region 时间导入数据

        public bool ImportData(rep_importconfig import, Dictionary<string, object> pairs)
        {
            var connection = context.Database.GetDbConnection();
            {
                // The non-generic Query returns Dapper rows that also act as IDictionary<string,
                // object>, which lets the overload below read column names from them. The pairs
                // become named parameters for the script.
                var data = connection.Query(import.ImportScript, new DynamicParameters(pairs), null, true, 60 * 60);
                // Its result is ignored, so this overload returns true whenever no exception is
                // thrown.
                ImportData(import, pairs, data);
            }
            return true;
        }

        public bool ImportData(rep_importconfig import, Dictionary<string, object> pairs, IEnumerable<object> data)
        {
            // With null or empty data, DeleteScript is not run either, so existing rows stay and
            // true is returned.
            if (data != null && data.Any())
            {
                var connection = context.Database.GetDbConnection();
                {
                    // BeginTransaction needs an open connection, and an already open one is left
                    // as it is.
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // Deleting and inserting in the same transaction means a failed insert
                            // rolls back the delete too.
                            connection.Execute(import.DeleteScript, new DynamicParameters(pairs), transaction, 60 * 60);

                            var list = new List<string>();
                            // Column names come from the first row only, which works because every
                            // row of one query has the same columns.
                            foreach (KeyValuePair<string, object> item in (dynamic)data.First())
                            {
                                list.Add(item.Key);
                            }

                            // Backticks quote MySQL identifiers. Columns Name and Value give
                            // "insert into T(`Name`,`Value`) values(@Name,@Value)".
                            var columns = string.Join(",", list.Select(w => $"`{w}`"));
                            var values = string.Join(",", list.Select(w => $"@{w}"));

                            var sql = $"insert into {import.TableName}({columns}) values({values})";

                            // Given a sequence, Dapper runs the insert once per row and binds each
                            // row's values to the @column parameters.
                            connection.Execute(sql, data, transaction, 60 * 60);

                            transaction.Commit();
                        }
                        catch (System.Exception ex)
                        {

                            transaction.Rollback();
                            throw ex;
                        }
                    }
                }
          
            }
            return true;
        }

        #endregion

        #region 数据处理

        /// <summary>
        /// 只执行脚本不需要返回主键
        /// </summary>
        /// <param name="import"></param>
        /// <param name="pairs"></param>
        /// <returns></returns>
        public bool UpdateData(rep_importconfig import, Dictionary<string, object> pairs)
        {
            var connection = context.Database.GetDbConnection();
            {
                // Returns true only if at least one row was affected. The timeout is one hour.
                return connection.Execute(import.ImportScript, new DynamicParameters(pairs),commandTimeout:60 * 60) > 0;
            }
        }

        #endregion
    }

}
