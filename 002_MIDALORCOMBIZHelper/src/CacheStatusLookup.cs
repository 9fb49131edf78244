/*
 * Converts reference columns in each table of a DataSet into JSON text describing the users,
 * statuses or attachments they point to. A pattern list pairs a column number with a type code,
 * and a column named "c" plus that number is resolved according to its code. The work runs in two
 * passes. First, get_refers walks every row of every table and fills three shared id lists, which
 * get_users, get_status and get_atts each resolve in a single batch. Second, new tables are built
 * that copy plain columns and write the JSON into "__c" columns. The string overloads parse a
 * "key:type;key:type" string into that pattern list and then delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Core;

namespace MIDALOR.COM.BIZHelper
{
    public partial class CacheStatusLookup
    {
        /// <summary>
        /// Needs args to carry a List&lt;CooConfigurationDTO&gt; at index 5, or at index 4 when
        /// index 5 holds some other type. The cache_name, db_conn, companyid and file_server keys
        /// are matched case-insensitively, and the first entry of each is used. If any of those
        /// keys is absent, the input ds is returned unchanged.
        /// </summary>
        public static DataSet coo_object(object[] args, DataSet ds, List<KeyValuePair<int, int>> pats)
        {
            DataSet new_ds = new DataSet();
            List<CooConfigurationDTO> configs = new List<CooConfigurationDTO>();
            // The exact runtime type is compared, so a subclass of the list at index 5 sends the
            // lookup to index 4 instead.
            if (args[5].GetType() == typeof(List<CooConfigurationDTO>))
                configs = args[5] as List<CooConfigurationDTO>;
            else
                configs = args[4] as List<CooConfigurationDTO>;

            List<CooConfigurationDTO> cachenames = configs.Where(x => x.configuration_key.ToLower() == "cache_name").ToList();
            if (cachenames.Count == 0)
                return ds;

            List<CooConfigurationDTO> connstrs = configs.Where(x => x.configuration_key.ToLower() == "db_conn").ToList();
            if (connstrs.Count == 0)
                return ds;

            List<CooConfigurationDTO> companyids = configs.Where(x => x.configuration_key.ToLower() == "companyid").ToList();
            if (companyids.Count == 0)
                return ds;

            List<CooConfigurationDTO> fileservers = configs.Where(x => x.configuration_key.ToLower() == "file_server").ToList();
            if (fileservers.Count == 0)
                return ds;
            string fileserver = fileservers[0].configuration_value;
            string cachename = cachenames[0].configuration_value;
            string connstr = connstrs[0].configuration_value;
            // Convert.ToInt32 runs outside the try block, so a non-numeric companyid throws here
            // without being logged.
            int companyId = Convert.ToInt32(companyids[0].configuration_value);
            // This may be empty; the catch block then logs nothing.
            List<CooConfigurationDTO> debug_log = configs.Where(x => x.configuration_key.ToLower() == "debug_log").ToList();

            // These three lists are shared by every table. get_refers appends to them through ref
            // and does not remove duplicates, so an id that appears in several rows is collected
            // once per occurrence.
            List<string> users_str_list = new List<string>();
            List<int> stats_int_list = new List<int>();
            List<Guid> atts_guid_list = new List<Guid>();

            try
            {
                foreach (DataTable dt in ds.Tables)
                {
                    // The gathering pass must finish for all tables before the batch lookups below
                    // run. The lookups resolve ids from every table at once, and the output pass
                    // only searches their results.
                    get_refers(cachename, companyId, connstr, dt, pats, ref users_str_list, ref stats_int_list, ref atts_guid_list);
                }

                // Each lookup takes the full id list gathered above. Users and statuses are
                // resolved through the cache name, and attachments through the connection string.
                List<cUser> users_list = get_users(cachename, companyId, users_str_list);
                List<CooStatusDTO> stats_list = get_status(cachename, companyId, stats_int_list);
                List<AttachmentDTO> atts_list = get_atts(connstr, companyId, atts_guid_list);

                // The returned tables are new objects. Callers get new_ds, not ds, whenever
                // configuration is complete and every table converts.
                foreach (DataTable dt in ds.Tables)
                {
                    DataTable new_dt = new DataTable();
                    List<string> columns_name = new List<string>();
                    Dictionary<string, string> output_to_source = new Dictionary<string, string>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        columns_name.Add(dc.ColumnName);
                        string output_name = dc.ColumnName;
                        // The first run of digits anywhere in the name is taken, so "c12" gives
                        // "12" and "name2x" gives "2". Any column whose number matches a pattern
                        // key becomes a string column, whatever its prefix, because it will hold
                        // JSON text.
                        string columnNumberString = Regex.Match(dc.ColumnName, @"\d+").Value;
                        // Only names of the exact form c<digits> get the "__" prefix. For example,
                        // "C7" becomes "__C7". The output_to_source map keeps the new name pointing back to
                        // the source name.
                        if (System.Text.RegularExpressions.Regex.IsMatch(output_name, @"^c\d+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            output_name = "__" + dc.ColumnName;

                        // Add throws on a duplicate key. For example, a table holding both "c7"
                        // and "__c7" maps two columns to "__c7", and the catch below then logs and
                        // rethrows.
                        output_to_source.Add(output_name, dc.ColumnName);

                        if (!string.IsNullOrWhiteSpace(columnNumberString) && pats.Any(x => x.Key == Convert.ToInt32(columnNumberString)))
                            new_dt.Columns.Add(output_name, typeof(string));
                        else
                            new_dt.Columns.Add(output_name, dc.DataType);
                    }

                    // Type codes 2 and 13 are both treated as single status ids, 12 as a single
                    // user, 19 as a comma-separated user list, 20 as a comma-separated status
                    // list, 10 as a comma-separated attachment list, and 11 as a single
                    // attachment. A pattern counts only when its exact lower-case "c" column
                    // exists in this table.
                    List<KeyValuePair<int, int>> statusIndexes = pats.Where(x => (x.Value == 2 || x.Value == 13) && columns_name.Contains("c" + x.Key)).ToList();
                    List<KeyValuePair<int, int>> userIndexes = pats.Where(x => x.Value == 12 && columns_name.Contains("c" + x.Key)).ToList();
                    List<KeyValuePair<int, int>> multiuserIndexes = pats.Where(x => x.Value == 19 && columns_name.Contains("c" + x.Key)).ToList();
                    List<KeyValuePair<int, int>> multistateIndex = pats.Where(x => x.Value == 20 && columns_name.Contains("c" + x.Key)).ToList();
                    List<KeyValuePair<int, int>> multiattIndex = pats.Where(x => x.Value == 10 && columns_name.Contains("c" + x.Key)).ToList();
                    List<KeyValuePair<int, int>> attIndex = pats.Where(x => x.Value == 11 && columns_name.Contains("c" + x.Key)).ToList();

                    // This list covers every pattern key, including codes none of the branches
                    // below handle. Such a column is neither copied nor filled, so it stays DBNull
                    // in the new row.
                    List<string> columns_pattern = new List<string>();
                    foreach (var item in pats)
                    {
                        columns_pattern.Add("c" + item.Key);
                    }

                    foreach (DataRow row in dt.Rows)
                    {
                        var new_dr = new_dt.NewRow();

                        foreach (var kvp in output_to_source)
                        {
                            // Matching here is case-sensitive. A source column "C7" is not in
                            // columns_pattern, so its raw value is copied. The typed branches below only
                            // address "c"/"__c" + key.
                            if (!columns_pattern.Contains(kvp.Value))
                                new_dr[kvp.Key] = row[kvp.Value];
                        }

                        foreach (var multiatt_kvp in multiattIndex)
                        {
                            // The empty JSON array is written first, so a DBNull source cell still
                            // yields "[]" instead of null.
                            new_dr["__c" + multiatt_kvp.Key] = "[]";
                            if (row["c" + multiatt_kvp.Key] != DBNull.Value)
                            {
                                List<Guid> guids = new List<Guid>();
                                // Trimming commas means ",g1,g2," splits into g1 and g2. An empty
                                // piece between two commas reaches new Guid and throws.
                                foreach (string guid_str in row["c" + multiatt_kvp.Key].ToString().Trim(',').Split(','))
                                {
                                    guids.Add(new Guid(guid_str));
                                }
                                // Guids with no match in atts_list are dropped without notice. The
                                // output keeps the order of atts_list, not the order of the cell.
                                List<AttachmentDTO> atts = atts_list.Where(x => guids.Contains(x.att_identity.GetValueOrDefault())).Select(x => common.DeepClone(x)).ToList();
                                foreach (AttachmentDTO att in atts)
                                {
                                    // This rewrite changes a copy of the DTO in atts_list, so a
                                    // later row or column that refers to the same attachment
                                    // starts again from the stored path.
                                    if (!att.FilePath.ToLower().StartsWith("http"))
                                    {
                                        att.FilePath = Regex.Replace(att.FilePath, @"\\+", "/");
                                        // Backslash runs are first turned into "/". Then the
                                        // separator before the last path segment is replaced by
                                        // "/100/" and the file server prefix is added. For
                                        // example, "docs\\sub\\a.pdf" becomes "docs/sub/a.pdf" and
                                        // then fileserver + "docs/sub/100/a.pdf". A bare "a.pdf"
                                        // has no separator, so it becomes fileserver + "a.pdf".
                                        att.FilePath = fileserver + Regex.Replace(att.FilePath, @"(\/|\\)+(?=[^\/\\]+$)", @"/100/");
                                    }
                                }
                                new_dr["__c" + multiatt_kvp.Key] = JsonConvert.SerializeObject(atts);
                            }
                        }

                        foreach (var att_kvp in attIndex)
                        {
                            new_dr["__c" + att_kvp.Key] = "{}";
                            if (row["c" + att_kvp.Key] != DBNull.Value)
                            {
                                // Matching compares the cell text with the Guid's default string
                                // form, which is lower-case with hyphens. A cell stored in another
                                // format will not match, and the "{}" written above is kept.
                                AttachmentDTO att = atts_list.Where(a => row["c" + att_kvp.Key].ToString() == a.att_identity.ToString()).Select(a => common.DeepClone(a)).FirstOrDefault();
                                if (att != null && !att.FilePath.ToLower().StartsWith("http"))
                                {
                                    att.FilePath = Regex.Replace(att.FilePath, @"\\+", "/");
                                    att.FilePath = fileserver + Regex.Replace(att.FilePath, @"(\/|\\)+(?=[^\/\\]+$)", @"/100/");
                                }
                                if (att != null)
                                    new_dr["__c" + att_kvp.Key] = JsonConvert.SerializeObject(att);
                            }
                        }

                        foreach (var user_kvp in userIndexes)
                        {
                            // A DBNull cell serializes this empty cUser. A non-null id with no
                            // match in users_list leaves user as null, which serializes as the
                            // JSON text "null".
                            cUser user = new cUser();
                            if (row["c" + user_kvp.Key] != DBNull.Value)
                            {
                                user = users_list.FirstOrDefault(u => row["c" + user_kvp.Key].ToString() == u.UserId.ToString());
                                if (user != null)
                                {
                                    // The copy keeps the cached user object in users_list
                                    // unchanged while PassWord is blanked for the JSON.
                                    cUser user_copy = common.DeepClone<cUser>(user);
                                    user_copy.PassWord = "";
                                    user = user_copy;
                                }
                            }
                            new_dr["__c" + user_kvp.Key] = JsonConvert.SerializeObject(user);
                        }

                        foreach (var multiuser_kvp in multiuserIndexes)
                        {
                            new_dr["__c" + multiuser_kvp.Key] = "[]";
                            if (row["c" + multiuser_kvp.Key] != DBNull.Value)
                            {
                                // Unlike the attachment list, this value is not trimmed of commas
                                // before each piece is parsed as a Guid.
                                List<Guid> user_ids = row["c" + multiuser_kvp.Key].ToString().Split(',').AsEnumerable().Select(a => new Guid(a)).ToList();

                                // Ids that match no user are dropped. The result follows the order
                                // of users_list, and users without a UserId compare as Guid.Empty.
                                List<cUser> users = users_list.Where(u => user_ids.Contains(u.UserId.GetValueOrDefault())).Select(u =>
                                {
                                    cUser user_copy = common.DeepClone<cUser>(u);
                                    user_copy.PassWord = "";
                                    return user_copy;
                                }).ToList();

                                new_dr["__c" + multiuser_kvp.Key] = JsonConvert.SerializeObject(users);
                            }
                        }

                        foreach (var status_kvp in statusIndexes)
                        {
                            new_dr["__c" + status_kvp.Key] = "{}";
                            if (row["c" + status_kvp.Key] != DBNull.Value)
                            {
                                // Convert.ToInt32 is applied to the cell on each comparison. A
                                // status id absent from stats_list leaves the "{}" written above.
                                CooStatusDTO stat = stats_list.FirstOrDefault(u => u.ID == Convert.ToInt32(row["c" + status_kvp.Key]));
                                if (stat != null)
                                    new_dr["__c" + status_kvp.Key] = JsonConvert.SerializeObject(stat);
                            }
                        }

                        foreach (var multistate_kvp in multistateIndex)
                        {
                            new_dr["__c" + multistate_kvp.Key] = "[]";
                            if (row["c" + multistate_kvp.Key] != DBNull.Value)
                            {
                                // For example, "3,8" becomes [3, 8]. Both are then matched against
                                // stats_list, and missing ids are left out of the serialized
                                // array.
                                List<int> status_ids = row["c" + multistate_kvp.Key].ToString().Split(',').AsEnumerable().Select(a => Convert.ToInt32(a)).ToList();

                                List<CooStatusDTO> stats = stats_list.Where(u => status_ids.Contains(u.ID)).ToList();

                                new_dr["__c" + multistate_kvp.Key] = JsonConvert.SerializeObject(stats);
                            }
                        }

                        // The row is added only after every typed column is filled, so the loops
                        // above may overwrite "__c" values freely.
                        new_dt.Rows.Add(new_dr);
                    }

                    new_ds.Tables.Add(new_dt);
                }

                // Tables keep the order of ds.Tables. The new tables carry no names, because
                // new_dt is created without one.
                return new_ds;
            }
            catch (Exception ex)
            {
                // On failure, the error is logged when a debug_log entry exists and passed on to
                // the caller, rather than returning a partly filled new_ds.
                if (debug_log.Count > 0)
                    util.LOG(ex, debug_log[0].configuration_value);
                throw;
            }
        }
        public static DataSet coo_object(object[] args, DataSet ds, string pats_str)
        {
            List<KeyValuePair<int, int>> pats = new List<KeyValuePair<int, int>>();
            // The pattern needs one or more "digits:digits" pairs joined by ";" with no trailing
            // separator. For example, "3:12;5:20" gives the pairs (3,12) and (5,20), while "3:12;"
            // fails the match. A failed match leaves pats empty, so no column is resolved and
            // every value is copied as is.
            if (System.Text.RegularExpressions.Regex.IsMatch(pats_str, @"^(\d+:\d+;)*?\d+:\d+$"))
            {
                string[] patArray = pats_str.Split(';');
                foreach (string pat in patArray)
                {
                    string[] key_and_type = pat.Split(':');
                    pats.Add(new KeyValuePair<int, int>(Convert.ToInt32(key_and_type[0]), Convert.ToInt32(key_and_type[1])));
                }
            }
            return coo_object(args, ds, pats);
        }

        /// <summary>
        /// Parses the pattern string exactly as the DataSet overload does, then hands a single
        /// table and the parsed list to the overload for tables.
        /// </summary>
        public static DataTable coo_object(object[] args, DataTable ds, string pats_str)
        {
            List<KeyValuePair<int, int>> pats = new List<KeyValuePair<int, int>>();
            if (System.Text.RegularExpressions.Regex.IsMatch(pats_str, @"^(\d+:\d+;)*?\d+:\d+$"))
            {
                string[] patArray = pats_str.Split(';');
                foreach (string pat in patArray)
                {
                    string[] key_and_type = pat.Split(':');
                    pats.Add(new KeyValuePair<int, int>(Convert.ToInt32(key_and_type[0]), Convert.ToInt32(key_and_type[1])));
                }
            }
            return coo_object(args, ds, pats);
        }

        /// <summary>
        /// Gathers ids for the batch lookups. It only appends to the three ref lists, which callers
        /// create and pass in across every table, so values from earlier tables are kept.
        /// cache_name, companyId and db_conn are accepted but not read here.
        /// </summary>
        protected static void get_refers(string cache_name, int companyId, string db_conn, DataTable dt, List<KeyValuePair<int, int>> pats, ref List<string> users_str_list, ref List<int> stats_int_list, ref List<Guid> atts_guid_list)
        {

            List<string> dt_cols = new List<string>();
            foreach (DataColumn dc in dt.Columns)
            {
                dt_cols.Add(dc.ColumnName);
            }

            // These filters must stay identical to those in the output pass. An id gathered here
            // but not there, or the reverse, would leave the output with lookups it does not use
            // or values it cannot find.
            List<KeyValuePair<int, int>> statusIndexes = pats.Where(x => (x.Value == 2 || x.Value == 13) && dt_cols.Contains("c" + x.Key)).ToList();
            List<KeyValuePair<int, int>> userIndexes = pats.Where(x => x.Value == 12 && dt_cols.Contains("c" + x.Key)).ToList();
            List<KeyValuePair<int, int>> multiuserIndexes = pats.Where(x => x.Value == 19 && dt_cols.Contains("c" + x.Key)).ToList();
            List<KeyValuePair<int, int>> multistateIndex = pats.Where(x => x.Value == 20 && dt_cols.Contains("c" + x.Key)).ToList();
            List<KeyValuePair<int, int>> multiattIndex = pats.Where(x => x.Value == 10 && dt_cols.Contains("c" + x.Key)).ToList();
            List<KeyValuePair<int, int>> attIndex = pats.Where(x => x.Value == 11 && dt_cols.Contains("c" + x.Key)).ToList();

            foreach (DataRow row in dt.Rows)
            {

                foreach (var multiatt_kvp in multiattIndex)
                {
                    if (row["c" + multiatt_kvp.Key] != DBNull.Value)
                    {
                        // As in the output pass, Trim(',') drops leading and trailing commas.
                        foreach (string guid in row["c" + multiatt_kvp.Key].ToString().Trim(',').Split(','))
                        {
                            atts_guid_list.Add(new Guid(guid));
                        }
                    }
                }

                foreach (var att_kvp in attIndex)
                {
                    if (row["c" + att_kvp.Key] != DBNull.Value)
                    {
                        // The single-attachment cell must parse as a Guid as a whole. Unlike the
                        // list branch, surrounding commas are not trimmed.
                        atts_guid_list.Add(new Guid(row["c" + att_kvp.Key].ToString()));
                    }
                }

                foreach (var kvp in userIndexes)
                {
                    if (row["c" + kvp.Key] != DBNull.Value)
                    {
                        // User ids are kept as raw strings. get_users receives them unparsed,
                        // while the output pass compares against UserId.ToString().
                        users_str_list.Add(row["c" + kvp.Key].ToString());
                    }
                }
                foreach (var kvp in multiuserIndexes)
                {
                    if (row["c" + kvp.Key] != DBNull.Value)
                    {
                        // Each comma-separated piece is added as it is, including empty pieces
                        // from doubled or trailing commas.
                        users_str_list.AddRange(row["c" + kvp.Key].ToString().Split(','));
                    }
                }
                foreach (var kvp in statusIndexes)
                {
                    if (row["c" + kvp.Key] != DBNull.Value)
                    {
                        // Single status cells of codes 2 and 13 are converted whole, so a
                        // non-numeric value throws out of the gathering pass and into the caller's
                        // catch.
                        stats_int_list.Add(Convert.ToInt32(row["c" + kvp.Key]));
                    }
                }

                foreach (var kvp in multistateIndex)
                {
                    if (row["c" + kvp.Key] != DBNull.Value)
                    {
                        foreach (string state_str in row["c" + kvp.Key].ToString().Split(','))
                        {
                            // For example, "3,8" adds 3 and 8 one after the other. Any piece that
                            // is not numeric throws here.
                            stats_int_list.Add(Convert.ToInt32(state_str));
                        }
                    }
                }
            }
        }
    }
}
