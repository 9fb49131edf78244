/*
 * Turns a query result table into one whose pattern columns hold JSON. Each pats entry's key picks
 * column "c<key>" and its value chooses how that cell's ids are expanded: user, status or
 * attachment, one id or a comma-separated list. Settings come from the configuration list in
 * args[5], and if cache_name, db_conn, companyid or file_server is missing the input table comes
 * back unchanged. A first pass over all rows gathers every id, then get_users, get_status and
 * get_atts run once with those ids, and a second pass builds each output row from their results.
 * Any exception is logged when debug_log is set and yields an empty table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Core;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace MIDALOR.COM.BIZHelper
{
    public partial class CacheStatusLookup
    {
        /// <summary>
        /// pats pairs are (column number, pattern code), and args needs at least six elements.
        /// Output column names can differ from input names: source c3 appears as __c3.
        /// </summary>
        public static DataTable coo_object(object[] args, DataTable ds, List<KeyValuePair<int, int>> pats)
        {
            try
            {
                var configs = args[5] as List<CooConfigurationDTO>;
                // Keys are compared lower-cased, so "Cache_Name" also matches. When a key appears
                // more than once, only the first entry's value is used below.
                var xml_cache_name = configs.Where(x => x.configuration_key.ToLower() == "cache_name").ToList();
                if (xml_cache_name.Count == 0)
                {
                    return ds;
                }
                var xml_db_conn = configs.Where(x => x.configuration_key.ToLower() == "db_conn").ToList();
                if (xml_db_conn.Count == 0)
                {
                    return ds;
                }
                var xml_companyid = configs.Where(x => x.configuration_key.ToLower() == "companyid").ToList();
                if (xml_companyid.Count == 0)
                {
                    return ds;
                }
                var xml_fileserver = configs.Where(x => x.configuration_key.ToLower() == "file_server").ToList();
                if (xml_fileserver.Count == 0)
                {
                    return ds;
                }

                var fileserver = xml_fileserver[0].configuration_value;
                var cache_name = xml_cache_name[0].configuration_value;
                var db_conn = xml_db_conn[0].configuration_value;
                // Convert.ToInt32 throws on a non-numeric companyid, which lands in the catch and
                // yields an empty table.
                var companyid = Convert.ToInt32(xml_companyid[0].configuration_value);
                var new_dt = new DataTable();
                var columns = new List<string>();
                var outputToSource = new Dictionary<string, string>();

                foreach (DataColumn col in ds.Columns)
                {
                    var name = col.ColumnName;
                    columns.Add(name);
                    // Columns named like "c7" become "__c7" so their JSON output cannot share a
                    // name with the raw value; outputToSource maps the new name back to the source name.
                    if (Regex.IsMatch(name, @"^c\d+$", RegexOptions.IgnoreCase))
                    {
                        name = "__" + name;
                    }
                    outputToSource.Add(name, col.ColumnName);
                    // The first run of digits in the possibly renamed name picks the type. For
                    // example, "__c4" gives 4, so if pats has key 4 the column is typed string to
                    // hold JSON text, while other columns keep the source type.
                    var columnNumber = Regex.Match(name, @"\d+").Value;
                    if (!string.IsNullOrWhiteSpace(columnNumber) && pats.Any(x => x.Key == Convert.ToInt32(columnNumber)))
                    {
                        new_dt.Columns.Add(name, typeof(string));
                    }
                    else
                    {
                        new_dt.Columns.Add(name, col.DataType);
                    }
                }

                // Pattern codes handled: 19 is many users, 2 and 13 are one status, 12 is one
                // user, 20 is many statuses, 10 is many attachments and 11 is one attachment. A
                // key with any other code gets a string column that neither the copy step nor any
                // pattern loop fills, so it stays DBNull.
                var multiUsers = pats.Where(x => x.Value == 19).ToList();
                var singleStatuses = pats.Where(x => x.Value == 2 || x.Value == 13).ToList();
                var singleUsers = pats.Where(x => x.Value == 12).ToList();
                var multiStatus = pats.Where(x => x.Value == 20).ToList();
                var multiAtt = pats.Where(x => x.Value == 10).ToList();
                var singleAtts = pats.Where(x => x.Value == 11).ToList();

                // Holds the source names of all pattern columns. The copy step skips these because
                // the pattern loops write their output instead.
                var columns_pattern = new List<string>();
                foreach (var cp in pats)
                {
                    columns_pattern.Add("c" + cp.Key);
                }

                var attids = new List<Guid>();
                var userids = new List<string>();
                var statusids = new List<int>();
                // Ids from every row are collected first so each lookup below runs once for the
                // whole table rather than once per row. Duplicate ids are not removed here.
                foreach (DataRow dr in ds.Rows)
                {
                    foreach (var multi in multiAtt)
                    {
                        if (dr["c" + multi.Key] != DBNull.Value)
                        {
                            // Surrounding commas are trimmed as in the second pass, so ",a,b,"
                            // gives the same two ids there and here.
                            string[] ids = dr["c" + multi.Key].ToString().Trim(new char[] { ',' }).Split(new char[] { ',' });
                            foreach (string id in ids)
                            {
                                // new Guid throws FormatException on a piece that is not a GUID,
                                // which ends in the catch and an empty result.
                                attids.Add(new Guid(id));
                            }
                        }
                    }
                    foreach (var attPat in singleAtts)
                    {
                        if (dr["c" + attPat.Key] != DBNull.Value)
                        {
                            attids.Add(new Guid(dr["c" + attPat.Key].ToString()));
                        }
                    }
                    foreach (var user in singleUsers)
                    {
                        if (dr["c" + user.Key] != DBNull.Value)
                        {
                            userids.Add(dr["c" + user.Key].ToString());
                        }
                    }
                    foreach (var user in multiUsers)
                    {
                        if (dr["c" + user.Key] != DBNull.Value)
                        {
                            // Unlike attachment lists, user lists are split without trimming
                            // commas, so ",a" yields an empty first entry.
                            userids.AddRange(dr["c" + user.Key].ToString().Split(new char[] { ',' }));
                        }
                    }
                    foreach (var status in singleStatuses)
                    {
                        if (dr["c" + status.Key] != DBNull.Value)
                        {
                            statusids.Add(Convert.ToInt32(dr["c" + status.Key]));
                        }
                    }
                    foreach (var status in multiStatus)
                    {
                        if (dr["c" + status.Key] != DBNull.Value)
                        {
                            string[] ids = dr["c" + status.Key].ToString().Split(new char[] { ',' });
                            foreach (string id in ids)
                            {
                                statusids.Add(Convert.ToInt32(id));
                            }

                        }
                    }
                }

                // Users and statuses are looked up with cache_name and attachments with db_conn,
                // each also given companyid and the ids gathered above.
                var listUsers = get_users(cache_name, companyid, userids);
                var listStatussets = get_status(cache_name, companyid, statusids);
                var listAtts = get_atts(db_conn, companyid, attids);

                foreach (DataRow dr in ds.Rows)
                {
                    var new_dr = new_dt.NewRow();
                    foreach (var column in outputToSource)
                    {
                        // Non-pattern cells are copied by mapping each output name back to its
                        // source. For example, a source column c5 whose number is not in pats has
                        // its value copied into __c5.
                        if (!columns_pattern.Contains(column.Value))
                        {
                            new_dr[column.Key] = dr[column.Value];
                        }
                    }
                    foreach (var multi in multiAtt)
                    {
                        new_dr["__c" + multi.Key] = "[]";
                        if (dr["c" + multi.Key] != DBNull.Value)
                        {
                            // As in the first pass, surrounding commas are trimmed, e.g. ",a,b,"
                            // gives two ids.
                            string[] idTexts = dr["c" + multi.Key].ToString().Trim(new char[] { ',' }).Split(new char[] { ',' });
                            var ids = new List<Guid>() { };
                            foreach (string idText in idTexts)
                            {
                                ids.Add(new Guid(idText));
                            }

                            // Ids in the cell that have no match in listAtts are left out of the
                            // array. Each listAtts element appears at most once, even if its id is
                            // repeated in the cell.
                            var atts = listAtts.Where(x => ids.Contains(x.att_identity.GetValueOrDefault())).Select(x => common.DeepClone(x)).ToList();
                            foreach (var att in atts)
                            {
                                // Paths that start with "http", in any letter case, are kept as
                                // they are.
                                if (!att.FilePath.ToLower().StartsWith("http"))
                                {
                                    // FilePath is changed on a copy of the object held in
                                    // listAtts, so a second row that refers to the same
                                    // attachment starts again from the stored path.
                                    att.FilePath = System.Text.RegularExpressions.Regex.Replace(att.FilePath, @"\\+", "/");
                                    // Take a stored path docs\x\a.png. The first replace gives
                                    // docs/x/a.png, and this one turns the last separator run into
                                    // /100/, giving the file_server value followed by
                                    // docs/x/100/a.png. A path with no separator gets only the
                                    // prefix.
                                    att.FilePath = fileserver + System.Text.RegularExpressions.Regex.Replace(att.FilePath, @"(\/|\\)+(?=[^\/\\]+$)", "/100/");
                                }
                            }

                            new_dr["__c" + multi.Key] = JsonConvert.SerializeObject(atts);
                        }
                    }
                    foreach (var attPat in singleAtts)
                    {
                        new_dr["__c" + attPat.Key] = "{}";
                        if (dr["c" + attPat.Key] != DBNull.Value)
                        {
                            // Matching uses the text form of att_identity, so the cell must use
                            // the same format as Guid.ToString (lower-case with hyphens). When
                            // nothing matches, the cell stays "{}".
                            var att = listAtts.Where(x => x.att_identity.ToString() == dr["c" + attPat.Key].ToString()).Select(x => common.DeepClone(x)).FirstOrDefault();

                            if (att != null && !att.FilePath.ToLower().StartsWith("http"))
                            {
                                att.FilePath = System.Text.RegularExpressions.Regex.Replace(att.FilePath, @"\\+", "/");
                                att.FilePath = fileserver + System.Text.RegularExpressions.Regex.Replace(att.FilePath, @"(\/|\\)+(?=[^\/\\]+$)", "/100/");
                            }
                            if (att != null)
                            {
                                new_dr["__c" + attPat.Key] = JsonConvert.SerializeObject(att);
                            }
                        }
                    }
                    foreach (var user in singleUsers)
                    {
                        // With a null cell this serializes a new empty cUser; with an id that is
                        // not found, matchedUser becomes null and the JSON is "null".
                        cUser matchedUser = new cUser();
                        if (dr["c" + user.Key] != DBNull.Value)
                        {
                            matchedUser = listUsers.FirstOrDefault(x => x.UserId.ToString() == dr["c" + user.Key].ToString());
                            if (matchedUser != null)
                            {
                                var userCopy = common.DeepClone(matchedUser);
                                // The password is blanked on a copy, so the JSON does not carry it
                                // while the objects in listUsers keep their value.
                                userCopy.PassWord = "";
                                matchedUser = userCopy;
                            }
                        }
                        new_dr["__c" + user.Key] = JsonConvert.SerializeObject(matchedUser);
                    }
                    foreach (var user in multiUsers)
                    {
                        new_dr["__c" + user.Key] = "[]";
                        if (dr["c" + user.Key] != DBNull.Value)
                        {
                            // Every comma-separated piece must parse as a GUID. An empty piece
                            // from a leading or doubled comma makes new Guid throw, which ends in
                            // the catch.
                            var ids = dr["c" + user.Key].ToString().Split(new char[] { ',' }).Select(a => new Guid(a)).ToList();
                            var matchedUsers = listUsers.Where(x => ids.Contains(x.UserId.GetValueOrDefault())).Select(x =>
                            {
                                var userCopy = common.DeepClone(x);
                                userCopy.PassWord = "";
                                return userCopy;
                            }).ToList();
                            new_dr["__c" + user.Key] = JsonConvert.SerializeObject(matchedUsers);
                        }
                    }
                    foreach (var status in singleStatuses)
                    {
                        new_dr["__c" + status.Key] = "{}";
                        if (dr["c" + status.Key] != DBNull.Value)
                        {
                            var matchedStatus = listStatussets.FirstOrDefault(x => x.ID.ToString() == dr["c" + status.Key].ToString());
                            if (matchedStatus != null)
                            {
                                // data1 is cleared on the object held in listStatussets itself,
                                // not on a copy, so it stays empty for every later row and column
                                // that uses the same status.
                                matchedStatus.data1 = "";
                                new_dr["__c" + status.Key] = JsonConvert.SerializeObject(matchedStatus);
                            }
                        }
                    }
                    foreach (var status in multiStatus)
                    {
                        new_dr["__c" + status.Key] = "[]";
                        if (dr["c" + status.Key] != DBNull.Value)
                        {
                            // Convert.ToInt32 throws on a non-numeric piece, including an empty
                            // one from a doubled comma, which ends in the catch.
                            var ids = dr["c" + status.Key].ToString().Split(new char[] { ',' }).Select(a => Convert.ToInt32(a)).ToList();
                            // Statuses whose ids are missing from listStatussets are dropped. A
                            // repeated id in the cell still gives one entry, because matching
                            // walks the status list and not the ids.
                            var matchedStatuses = listStatussets.Where(x => ids.Contains(x.ID)).ToList();
                            foreach (var item in matchedStatuses)
                            {
                                item.data1 = "";
                            }
                            new_dr["__c" + status.Key] = JsonConvert.SerializeObject(matchedStatuses);
                        }
                    }
                    new_dt.Rows.Add(new_dr);
                }

                // Only new_dt carries the results. The method writes nothing into ds itself.
                return new_dt;
            }
            catch (Exception e)
            {
                // Reads args[5] again because configs from the try block is out of scope here; the
                // key is matched lower-cased as above, and without a debug_log setting nothing is
                // logged.
                var configs = args[5] as List<CooConfigurationDTO>;
                var debug_log = configs.Where(x => x.configuration_key.ToLower() == "debug_log").Select(x => x.configuration_value).FirstOrDefault();
                if (debug_log != null)
                {
                    util.LOG(e, debug_log);
                }
            }
            // Reached only after an exception; callers get an empty table with no columns.
            return new DataTable();
        }
    }
}
