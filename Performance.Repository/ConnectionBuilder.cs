/*
 * Creates unopened ADO.NET connections for MySQL, SQL Server or Oracle. A connection can come from
 * a ready connection string, or from host, database and credentials, which GetConnectionString
 * turns into a provider-specific string before the string-based Create is called.
 */
using System.Data;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;

namespace Performance.Repository {

    public class ConnectionBuilder {

        public static IDbConnection Create(DatabaseType type, string connectionString)
        {
            switch (type)
            {
                case DatabaseType.MySql:
                    return new MySqlConnection(connectionString);
                case DatabaseType.SqlServer:
                    return new SqlConnection(connectionString);
                case DatabaseType.Oracle:
                    return new OracleConnection(connectionString);
                default:
                    // Any DatabaseType other than the three handled here throws.
                    throw new System.Exception($"nonsupport {DatabaseType.MySql}");
            }
        }

        public static string GetConnectionString(DatabaseType type, string ip, string database, string uid,string pwd)
        {
            var connectionString = "";
            switch (type)
            {
                case DatabaseType.MySql:
                    // The port is fixed at 3306, so ip must be a bare host. Convert Zero Datetime
                    // turns zero dates into DateTime.MinValue, and Allow User Variables lets
                    // scripts use @variables.
                    connectionString = "Server=" + ip + ";Database=" + database + ";Uid=" + uid + ";Pwd=" + pwd
                                + ";connection timeout=12000;pooling=true;charset=utf8;Convert Zero Datetime=True;port=3306;Allow User Variables=True;;";
                        break;
                case DatabaseType.SqlServer:
                    // Uses SQL Server keyword names. Only the connection timeout is added to the
                    // caller's values.
                    connectionString = "data source=" + ip + ";initial catalog=" + database + ";user id=" + uid + ";password=" + pwd
                                + ";connection timeout=12000;";
                        break;
                case DatabaseType.Oracle:
                    // Builds a full Oracle descriptor on port 1521, where database is used as the
                    // service name, not a SID.
                    connectionString = "Password=" + pwd + ";User ID=" + uid + ";Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=" + ip + ")(PORT=1521)))(CONNECT_DATA=(SERVICE_NAME=" + database + ")));";
                        break;
                default:
                    throw new System.Exception($"nonsupport {DatabaseType.MySql}");
            }

            return connectionString;
        }

        /// <summary>
        /// Chains the two methods above, so the same type picks both the string format and the
        /// connection class.
        /// </summary>
        public static IDbConnection Create(DatabaseType type,string ip, string database, string uid,string pwd)
        {
            var connectionString = GetConnectionString(type, ip, database, uid, pwd);

            return Create(type, connectionString);
        }
    }

}
