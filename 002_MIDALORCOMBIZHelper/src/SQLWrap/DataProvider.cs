/*
 * Wraps ADO.NET calls for SQL Server. Each public method builds its command through Command, runs
 * it, and then clears the command's parameters before the connection is disposed. GetDataTable
 * builds on GetDataSet, and ExecuteNonQuery builds on ExecuteSql. Callers pass a connection string
 * on every call, and nothing is shared between calls.
 */
using System.Data;
using System.Data.SqlClient;

namespace MIDALOR.COM.SQLWrap
{
    /// <summary>
    /// Runs SQL against the database a connection string names; each call opens and closes its own
    /// connection.
    /// </summary>
    public static class DataProvider
    {
        private static SqlCommand Command(SqlConnection conn, string sql, SqlParameter[] parameters, CommandType type = CommandType.Text)
        {
            // Commands may run for 300 seconds, instead of the 30-second ADO.NET default, before
            // they time out.
            var cmd = new SqlCommand(sql, conn) { CommandType = type, CommandTimeout = 300 };
            // A null array adds no parameters, so callers can omit them.
            if (parameters != null) cmd.Parameters.AddRange(parameters);
            return cmd;
        }

        /// <summary>Fills one table per result set of the batch.</summary>
        public static DataSet GetDataSet(string sql, string connectionString, params SqlParameter[] ps)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = Command(conn, sql, ps))
            {
                var ds = new DataSet();
                // Fill opens the closed connection itself and closes it again afterwards, so this
                // method has no conn.Open call.
                new SqlDataAdapter(cmd).Fill(ds);
                // A SqlParameter can belong to only one command's collection at a time, so
                // clearing here lets callers reuse the same parameter objects in a later call.
                cmd.Parameters.Clear();
                return ds;
            }
        }

        public static DataTable GetDataTable(string sql, string connectionString, params SqlParameter[] ps)
        {
            var ds = GetDataSet(sql, connectionString, ps);
            // Only the first result set is returned, and a batch that yields no result set gives
            // an empty table instead of throwing.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public static int ExecuteSql(string sql, string connectionString, params SqlParameter[] ps)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = Command(conn, sql, ps))
            {
                conn.Open();
                var affectedRows = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return affectedRows;
            }
        }

        public static int ExecuteNonQuery(string sql, string connectionString)
        {
            return ExecuteSql(sql, connectionString);
        }

        public static object ExecuteScalar(string sql, string connectionString, params SqlParameter[] ps)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = Command(conn, sql, ps))
            {
                conn.Open();
                // ExecuteScalar returns the first column of the first row, null when there are no
                // rows, and DBNull when that value is NULL.
                var result = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return result;
            }
        }

        /// <summary>Calls a stored procedure; its output parameters are filled on return.</summary>
        public static object ProcedureScalar(string procName, string connectionString, params SqlParameter[] ps)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = Command(conn, procName, ps, CommandType.StoredProcedure))
            {
                conn.Open();
                var result = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return result;
            }
        }

        public static DataSet ProcedureDataSet(string procName, SqlParameter[] ps, string tableName, string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = Command(conn, procName, ps, CommandType.StoredProcedure))
            {
                var ds = new DataSet();
                // The first result set is named tableName, and any later ones are named
                // tableName1, tableName2 and so on.
                new SqlDataAdapter(cmd).Fill(ds, tableName);
                cmd.Parameters.Clear();
                return ds;
            }
        }
    }
}
