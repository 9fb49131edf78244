/*
 * Replaces reference values in a DataTable with JSON strings that pair each identifier with a
 * display name from caller-supplied lookup dictionaries. mappingResource visits every row and, for
 * every pattern, reads the column "__c" + pattern ID and branches on pTypeId. Single status,
 * department, attachment or user values become one JSON object. Comma-separated lists become a
 * JSON array of the items that matched. Empty or unmatched single values get a fixed placeholder
 * object, and empty lists get "[]". The dictionaries are only read, and each cell is overwritten
 * in place, so on entry a column must still hold raw identifiers, not text that was already
 * rewritten.
 */
namespace zentevio
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using Newtonsoft.Json;

    public partial class GETDATA :ZENTEVIOBase
    {
        /// <summary>
        /// Rewrites sourceTable in place and returns the same instance. Every pattern's column
        /// "__c" + ID must exist in the table. Dictionary lookups only read; nothing is added to
        /// them. Names and file paths are written as escaped JSON strings.
        /// </summary>
        public DataTable mappingResource(List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO> viewPats, DataTable sourceTable, ref Dictionary<string, string> attDic, ref Dictionary<string, string> userDic, ref Dictionary<int, string> statusDic, ref Dictionary<int, string> departmentDic)
        {
            // Every pattern is applied to every row, so the work grows as rows times patterns.
            foreach (DataRow row in sourceTable.Rows)
            {
                foreach (var pat in viewPats)
                {
                    // For example, a pattern with ID 7 reads and writes the column "__c7".
                    var field = "__c" + pat.ID;
                    switch (pat.pTypeId)
                    {
                        // Types 14 through 18 leave the cell unchanged. There is no default
                        // branch, so any pTypeId not listed here is also left as it is.
                        case 14:

                            break;
                        case 15:

                            break;
                        case 16:
                            break;
                        case 17:
                            break;
                        case 18:
                            break;
                        // Types 2 and 13 share this branch. Both resolve through statusDic and
                        // write the key statusName.
                        case 2: //称谓
                        case 13://会议状态
                            // DBNull or the literal "{}" counts as empty and gets the placeholder
                            // with ID 0 and an empty name.
                            if (row[field] == DBNull.Value || row[field].ToString() == "{}")
                            {
                                row[field] = "{\"ID\": 0 ,\"statusName\":\"\" }";
                            }
                            else
                            {
                                string dataId = row[field].ToString();
                                // The stored text must parse as an Int32, or Convert.ToInt32
                                // throws. For example, "3" with statusDic[3] = "Open" gives
                                // {"ID":3,"statusName":"Open"}.
                                if (statusDic.ContainsKey(Convert.ToInt32(dataId)))
                                {
                                    // The ID is written unquoted as a number. The name comes from
                                    // statusDic.
                                    row[field] = string.Format("{{\"ID\":{0},\"statusName\":{1}}}", Convert.ToInt32(dataId), JsonConvert.ToString(statusDic[Convert.ToInt32(dataId)] ?? ""));
                                }
                                else
                                {
                                    // An ID that is not in the dictionary is not kept: the cell
                                    // gets the same ID 0 placeholder as an empty value.
                                    row[field] = "{\"ID\": 0 ,\"statusName\":\"\" }";
                                }
                            }
                            break;
                        // This works like the status branch but looks up departmentDic and writes
                        // departmentName.
                        case 26: //部门

                            if (row[field] == DBNull.Value || row[field].ToString() == "{}")
                            {
                                row[field] = "{\"ID\": 0 ,\"departmentName\":\"\" }";
                            }
                            else
                            {
                                string dataId = row[field].ToString();
                                if (departmentDic.ContainsKey(Convert.ToInt32(dataId)))
                                {
                                    row[field] = string.Format("{{\"ID\":{0},\"departmentName\":{1}}}", Convert.ToInt32(dataId), JsonConvert.ToString(departmentDic[Convert.ToInt32(dataId)] ?? ""));
                                }
                                else
                                {
                                    row[field] = "{\"ID\": 0 ,\"departmentName\":\"\" }";
                                }
                            }
                            break;
                        case 11: //附件
                            if (row[field] == DBNull.Value || row[field].ToString() == "{}")
                            {
                                row[field] = "{ \"att_identity\":\"\",\"FilePath\":\"\" }";
                            }
                            else
                            {
                                string dataIdentity = row[field].ToString();
                                // The lookup uses the lower-cased identity, so attDic keys must be
                                // stored in lower case to match. The value written still keeps its
                                // original casing.
                                if (attDic.ContainsKey(dataIdentity.ToLower()))
                                {
                                    // The identity is placed between quotes as it stands, while
                                    // FilePath is quoted and escaped by JsonConvert.ToString. For
                                    // example, "AB12" with attDic["ab12"] = "/f/x.pdf" gives {
                                    // "att_identity":"AB12","FilePath":"/f/x.pdf" }.
                                    row[field] = string.Format("{{ \"att_identity\":\"{0}\",\"FilePath\":{1} }}", dataIdentity, JsonConvert.ToString(attDic[dataIdentity.ToLower()] ?? ""));
                                }
                                else
                                {
                                    row[field] = "{ \"att_identity\":\"\",\"FilePath\":\"\" }";
                                }
                            }
                            break;
                        // This matches the attachment branch but uses userDic, UserId and
                        // XingMing.
                        case 12: //人员
                            if (row[field] == DBNull.Value || row[field].ToString() == "{}")
                            {
                                row[field] = "{ \"UserId\":\"\",\"XingMing\":\"\" }";
                            }
                            else
                            {
                                string dataIdentity = row[field].ToString();
                                if (userDic.ContainsKey(dataIdentity.ToLower()))
                                {
                                    row[field] = string.Format("{{ \"UserId\":\"{0}\",\"XingMing\":{1} }}", dataIdentity, JsonConvert.ToString(userDic[dataIdentity.ToLower()] ?? ""));
                                }
                                else
                                {
                                    row[field] = "{ \"UserId\":\"\",\"XingMing\":\"\" }";
                                }
                            }
                            break;
                        // The list types test for "[]" instead of "{}", and their empty result is
                        // an empty JSON array.
                        case 10://批量附件
                            if (row[field] == DBNull.Value || row[field].ToString() == "[]")
                            {
                                row[field] = "[]";
                            }
                            else
                            {
                                string dataIdentity = row[field].ToString();
                                // Items are split on commas without trimming, so an item such as "
                                // b" with a leading space will not match the key "b".
                                string[] identities = dataIdentity.Split(',');
                                var entries = new StringBuilder();
                                foreach (var identity in identities)
                                {
                                    // An item with no match is left out of the array. No
                                    // placeholder is added in its place.
                                    if (attDic.ContainsKey(identity.ToLower()))
                                    {
                                        entries.AppendFormat("{{ \"att_identity\":\"{0}\",\"FilePath\":{1} }},", identity, JsonConvert.ToString(attDic[identity.ToLower()] ?? ""));
                                    }
                                }
                                // Each entry ends with a comma, and Trim removes the last one. For
                                // example, "a,b" with both matched gives [{...},{...}], and with
                                // neither matched gives [].
                                row[field] = "[" + entries.ToString().Trim(',') + "]";
                            }
                            break;
                        case 19://批量人员
                            if (row[field] == DBNull.Value || row[field].ToString() == "[]")
                            {
                                row[field] = "[]";
                            }
                            else
                            {
                                string dataIdentity = row[field].ToString();
                                string[] identities = dataIdentity.Split(',');
                                var entries = new StringBuilder();
                                foreach (var identity in identities)
                                {
                                    // Items are matched the same way as batch attachments, using
                                    // the lower-cased key in userDic.
                                    if (userDic.ContainsKey(identity.ToLower()))
                                    {
                                        entries.AppendFormat("{{ \"UserId\":\"{0}\",\"XingMing\":{1} }},", identity, JsonConvert.ToString(userDic[identity.ToLower()] ?? ""));
                                    }
                                }
                                row[field] = "[" + entries.ToString().Trim(',') + "]";
                            }
                            break;
                        // Status IDs are written unquoted as numbers, the same as in the single
                        // status branch.
                        case 20: //批量状态
                            if (row[field] == DBNull.Value || row[field].ToString() == "[]")
                            {
                                row[field] = "[]";
                            }
                            else
                            {
                                string dataIdentity = row[field].ToString();
                                string[] identities = dataIdentity.Split(',');
                                var entries = new StringBuilder();
                                foreach (var identity in identities)
                                {
                                    // Every item must parse as an integer, or Convert.ToInt32
                                    // throws; an empty item, as from a trailing comma, is skipped.
                                    if (!string.IsNullOrWhiteSpace(identity) && statusDic.ContainsKey(Convert.ToInt32(identity)))
                                    {
                                        entries.AppendFormat("{{ \"ID\":{0},\"statusName\":{1} }},", Convert.ToInt32(identity), JsonConvert.ToString(statusDic[Convert.ToInt32(identity)] ?? ""));
                                    }
                                }
                                // The trailing comma is trimmed here too. If no item matched, the
                                // cell becomes "[]".
                                row[field] = "[" + entries.ToString().Trim(',') + "]";
                            }
                            break;
                    }
                }
            }
            // AcceptChanges is not called here, so rows that were Unchanged before this call now
            // have RowState Modified.
            return sourceTable;
        }
    }
}
