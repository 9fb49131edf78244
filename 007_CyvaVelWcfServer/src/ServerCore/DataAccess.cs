/*
 * Provides data-access helpers. TmpDataProvider runs SQL against the master database named in
 * configuration. ConnectionTools retargets an Entity Framework context's connection. DataRowExt
 * copies DataRow columns onto DTO properties by name, and SysLog appends timestamped lines to a
 * daily text file. SCS builds its cached lists through DataRowExt.To and reads the master tables
 * through TmpDataProvider.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Data;
using MIDALOR.COM.SQLWrap;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// DataProvider against the master database (Company, coo and the database registry); its
    /// connection string is the "CyvaVelMaster" entry of connectionStrings.
    /// </summary>
    public static class TmpDataProvider
    {
        public static string ConnectionString
        {
            // When the configuration has no entry under that name, the indexer returns null and
            // this getter throws a NullReferenceException.
            get { return ConfigurationManager.ConnectionStrings["CyvaVelMaster"].ConnectionString; }
        }

        public static DataSet GetDataSet(string sql, params SqlParameter[] parameters)
        {
            return DataProvider.GetDataSet(sql, ConnectionString, parameters);
        }

        public static DataTable GetDataTable(string sql, params SqlParameter[] parameters)
        {
            return DataProvider.GetDataTable(sql, ConnectionString, parameters);
        }

        public static object ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            return DataProvider.ExecuteScalar(sql, ConnectionString, parameters);
        }
    }

    public static class ConnectionTools
    {
        /// <summary>
        /// Points the context's store connection at another catalog before the context first opens it.
        /// </summary>
        public static void ChangeDatabase(DbContext source, string initialCatalog, string dataSource, string userId, string password)
        {
            var sqlCnxStringBuilder = new SqlConnectionStringBuilder(source.Database.Connection.ConnectionString);
            // Only non-empty arguments replace their part; a null or empty argument keeps the
            // value already in the context's connection string.
            if (!string.IsNullOrEmpty(initialCatalog)) sqlCnxStringBuilder.InitialCatalog = initialCatalog;
            if (!string.IsNullOrEmpty(dataSource)) sqlCnxStringBuilder.DataSource = dataSource;
            if (!string.IsNullOrEmpty(userId)) sqlCnxStringBuilder.UserID = userId;
            if (!string.IsNullOrEmpty(password)) sqlCnxStringBuilder.Password = password;
            // SqlConnection refuses a ConnectionString change while open, so an open connection is
            // closed first.
            if (source.Database.Connection.State != ConnectionState.Closed) source.Database.Connection.Close();
            source.Database.Connection.ConnectionString = sqlCnxStringBuilder.ConnectionString;
        }
    }

    /// <summary>
    /// Reads a row into a DTO: every public property whose name matches a column takes its value.
    /// </summary>
    public static class DataRowExt
    {
        public static T To<T>(DataRow row) where T : new()
        {
            var dto = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                // Read-only properties, properties with no matching column and DBNull cells are
                // skipped, so those properties keep their default values.
                if (!property.CanWrite || !row.Table.Columns.Contains(property.Name) || row.IsNull(property.Name)) continue;
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                object value = row[property.Name];
                // The value is stored as is when it already has the target type, with nullable
                // types compared by their underlying type. For example, an Int32 cell of 5 read
                // into a decimal? property goes through Convert.ChangeType and becomes 5m. Guid
                // targets are parsed from the value's text.
                property.SetValue(dto, type.IsInstanceOfType(value) ? value : (type == typeof(Guid) ? new Guid(value.ToString()) : Convert.ChangeType(value, type)), null);
            }
            return dto;
        }

        public static CooItemDTO ItemDTO(DataRow r) { return To<CooItemDTO>(r); }
        public static CooItemJoinDTO JoinDTO(DataRow r) { return To<CooItemJoinDTO>(r); }
        public static AttachmentDTO AttaDTO(DataRow r) { return To<AttachmentDTO>(r); }
    }
}

namespace CyvaVel.WcfServer.ServerCore
{
    public static class SysLog
    {
        private static readonly object sync = new object();

        /// <summary>
        /// Appends a line to log/yyyyMMdd.txt under appSettings "LogPath" (default: the program's folder).
        /// </summary>
        public static void LogTxt(string message)
        {
            // Without a LogPath setting, the base directory of the app domain is used; a log
            // subfolder is added in both cases.
            string dir = Path.Combine(ConfigurationManager.AppSettings["LogPath"] ?? AppDomain.CurrentDomain.BaseDirectory, "log");
            // The lock keeps writers in this process from interleaving appends. CreateDirectory
            // does nothing when the folder already exists.
            lock (sync)
            {
                Directory.CreateDirectory(dir);
                // One file per day, named by the yyyyMMdd date, with each line starting with the
                // time, as in "14:03:07 message".
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("HH:mm:ss ") + message + Environment.NewLine);
            }
        }
    }
}
