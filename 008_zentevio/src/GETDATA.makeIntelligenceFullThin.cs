/*
 * Builds SQL and reshapes query results for a category view that can pull in fields from related
 * categories. The string overload of selectBuilding turns a comma-separated category id list into
 * a select statement. The first id names the main table, and every other category is reached
 * through left joins along a chain. That chain is either read from the page's join setting or
 * found by chainJoins over viewJoins. newCategoryIds and newViewPats widen the category and field
 * lists with the categories that search conditions name. makeIntelligenceFullThin turns a result
 * table with c{id} columns into one with typed __c{id} columns, collecting status, user and
 * attachment values into the caller's lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
namespace zentevio {
    public partial class GETDATA : ZENTEVIOBase {
        /// <summary>
        /// Builds the new table's columns first, then copies each source row into it. The three ref
        /// lists are only appended to, so values from every row accumulate, duplicates included.
        /// </summary>
        public DataTable makeIntelligenceFullThin(int? mainCategoryId, List<CooItemPatternDTO> viewPats, DataTable sourceTable, ref List<string> listAtt, ref List<string> listUsers, ref List<int?> listStatus) {
            var result = new DataTable();
            // Column type is chosen by the pattern's pTypeId; a type not listed here gets no
            // column and no copied value.
            foreach (var pat in viewPats) {
                var name = "__c" + pat.ID;
                switch (pat.pTypeId) {
                    case 1:
                    case 21:
                        result.Columns.Add(name, typeof(bool));
                        break;
                    case 3:
                        result.Columns.Add(name, typeof(int));
                        break;
                    case 16:
                        result.Columns.Add(name, typeof(int));
                        // For a pattern of a non-main category, a c{categoryId}rowid Guid column
                        // carries that joined row's server_identity, matching the alias the string
                        // selectBuilding selects.
                        if (pat.categoryId != mainCategoryId) {
                            result.Columns.Add(string.Format("c{0}rowid", pat.categoryId), typeof(Guid));
                        }
                        break;
                    case 18:
                        result.Columns.Add(name, typeof(string));
                        // Tree patterns also add rootId, treeIndex, and string-typed treeNode and
                        // treeText columns; the same names are excluded from the pass-through
                        // below so they are not added twice.
                        result.Columns.Add("rootId", typeof(Guid));
                        result.Columns.Add("treeIndex", typeof(float));
                        result.Columns.Add("treeNode");
                        result.Columns.Add("treeText");
                        break;
                    case 4:
                        result.Columns.Add(name, typeof(decimal));
                        break;
                    case 5:
                    case 7:
                    case 2:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 17:
                    case 19:
                    case 20:
                    case 24:
                    case 26:
                        result.Columns.Add(name, typeof(string)); break;
                    case 6: result.Columns.Add(name, typeof(DateTime)); break;
                    // Type 22 has no statements, so it falls through to 23 and gets a Guid column.
                    case 22:

                    case 23: result.Columns.Add(name, typeof(Guid)); break;
                }
            }
            // ID is filled later from the main category's type 16 pattern.
            result.Columns.Add("ID", typeof(int));
            result.Columns.Add("server_identity", typeof(Guid));
            // Every other source column passes through under its own name and type. For example,
            // source columns c12, c4rowid and title yield only title here, since c{n} values go to
            // __c columns and rowid columns are added above.
            foreach (DataColumn col in sourceTable.Columns) {
                if (!Regex.IsMatch(col.ColumnName, "^c\\d+$")
                    && !Regex.IsMatch(col.ColumnName, "^c\\d+rowid$")
                    && col.ColumnName != "ID"
                    && col.ColumnName != "server_identity"
                    && col.ColumnName != "rootId" && col.ColumnName != "treeIndex" && col.ColumnName != "treeNode" && col.ColumnName != "treeText"
                    )
                    result.Columns.Add(col.ColumnName, col.DataType);
            }
            foreach (DataRow row in sourceTable.Rows) {
                var newRow = result.NewRow();
                foreach (var pat in viewPats) {
                    // A pattern with no c{ID} column in the source leaves its __c column DBNull
                    // for this row.
                    if (!row.Table.Columns.Contains("c" + pat.ID)) {
                        continue;
                    }
                    var name = "__c" + pat.ID;
                    switch (pat.pTypeId) {
                        case 18:
                            newRow[name] = row["c" + pat.ID].ToString();
                            if (row.Table.Columns.Contains("treeNode")) {
                                newRow["treeNode"] = row["treeNode"];
                                newRow["treeText"] = row["treeText"];
                                // Both tables need a depth column here, which happens only when
                                // the source has one, since it then passes through.
                                newRow["depth"] = row["depth"];
                            }
                            break;
                        case 16:
                            newRow[name] = row["c" + pat.ID];
                            // For the main category the value also becomes the row's ID; for
                            // others the source must carry the c{categoryId}rowid column being
                            // copied.
                            if (pat.categoryId == mainCategoryId) {
                                newRow["ID"] = row["c" + pat.ID];
                            } else {
                                newRow[string.Format("c{0}rowid", pat.categoryId)] = row[string.Format("c{0}rowid", pat.categoryId)];
                            }
                            break;
                        case 1:
                        case 3:
                        case 4:
                        case 6:
                        case 21:
                        case 22:
                        case 23:
                        case 26:
                            // Plain types copy the raw value, DBNull included.
                            newRow[name] = row["c" + pat.ID];
                            break;
                        case 5:
                        case 7:
                            // Null becomes an empty string; otherwise the text goes through
                            // protect_square before being stored.
                            newRow[name] = row["c" + pat.ID] == DBNull.Value ? string.Empty : protect_square(row["c" + pat.ID].ToString());
                            break;
                        case 2:
                        case 13:
                            newRow[name] = row["c" + pat.ID];
                            if (row["c" + pat.ID] != DBNull.Value) {
                                // The status is converted to int, so a non-numeric value throws.
                                listStatus.Add(Convert.ToInt32(row["c" + pat.ID]));
                            }
                            break;
                        case 12:
                            newRow[name] = row["c" + pat.ID];
                            if (row["c" + pat.ID] != DBNull.Value) {
                                // The user value is collected as text.
                                listUsers.Add(row["c" + pat.ID].ToString());
                            }
                            break;
                        case 11:
                            newRow[name] = row["c" + pat.ID];
                            if (row["c" + pat.ID] != DBNull.Value) {
                                // The attachment value is collected as text.
                                listAtt.Add(row["c" + pat.ID].ToString());
                            }
                            break;
                        case 10:
                            // Null is stored as "[]", otherwise the raw text; each comma-separated
                            // part is then collected untrimmed, so "a,b" adds "a" and "b".
                            newRow[name] = row["c" + pat.ID] == DBNull.Value ? "[]" : row["c" + pat.ID];
                            if (row["c" + pat.ID] != DBNull.Value) {
                                listAtt.AddRange(row["c" + pat.ID].ToString().Split(','));
                            }
                            break;
                        case 19:
                            newRow[name] = row["c" + pat.ID] == DBNull.Value ? "[]" : row["c" + pat.ID];
                            if (row["c" + pat.ID] != DBNull.Value) {
                                listUsers.AddRange(row["c" + pat.ID].ToString().Split(','));
                            }
                            break;
                        case 20:
                            newRow[name] = row["c" + pat.ID] == DBNull.Value ? "[]" : row["c" + pat.ID];
                            if (row["c" + pat.ID] != DBNull.Value) {
                                var parts = row["c" + pat.ID].ToString().Split(',');
                                // Each part is parsed as an int: "3,5" adds 3 and 5, while an
                                // empty part as in "3,,5" throws.
                                var statuses = parts.Select(c => (int?)Convert.ToInt32(c)).ToList();
                                listStatus.AddRange(statuses);
                            }
                            break;

                    }
                }
                // Without a source server_identity column the value stays DBNull.
                if (sourceTable.Columns.Contains("server_identity")) {
                    newRow["server_identity"] = row["server_identity"];
                }
                foreach (DataColumn col in sourceTable.Columns) {
                    // Unlike the column setup, tree columns are not excluded here, so a
                    // pass-through value would overwrite the values set in the type 18 case;
                    // a column the table did not get (tree columns with no type 18 pattern) is
                    // skipped.
                    if (!Regex.IsMatch(col.ColumnName, "^c\\d+$")
                      && !Regex.IsMatch(col.ColumnName, "^c\\d+rowid$")
                      && col.ColumnName != "ID"
                      && col.ColumnName != "server_identity"
                      && result.Columns.Contains(col.ColumnName)
                  )
                        newRow[col.ColumnName] = row[col.ColumnName];
                }
                // The row is added only after every column has been set.
                result.Rows.Add(newRow);
            }
            return result;
        }
        /// <summary>
        /// Each id must parse as an int. For example, "5,7,9" selects CyvaVel_5.* plus the fields
        /// of categories 7 and 9, joined onto CyvaVel_5.
        /// </summary>
        public string selectBuilding(string categoryIds) {
            StringBuilder fromClause = new StringBuilder();
            StringBuilder selectList = new StringBuilder();
            var idTexts = categoryIds.Split(',');
            var categoryIdList = idTexts.Select(x => Convert.ToInt32(x)).ToList();
            var mainCategoryId = categoryIdList[0];
            fromClause.Append(string.Format(" from CyvaVel_{0}", mainCategoryId));
            selectList.AppendFormat(" CyvaVel_{0}.* ",mainCategoryId);
            // Maps a category id to an explicit join chain; an entry here is used instead of
            // chainJoins.
            Dictionary<int, List<int>> chainDic = new Dictionary<int, List<int>>();
            if (page != null && !string.IsNullOrWhiteSpace(page.pageProperty)) {
                // Pulls the value of a join key out of pageProperty, accepting either quote style;
                // the captured value cannot contain quotes. With no match the group value is empty
                // and no chains are read.
                var joinMatch = Regex.Match(page.pageProperty, "['\"]join['\"]:['\"]([^'\"]+)['\"]");
                var joinSetting = joinMatch.Groups[1].Value;
                if (!string.IsNullOrWhiteSpace(joinSetting)) {
                    // Each property name is a category id and its value a list of ids, so a
                    // property "7" with value [0, 5, 7] gives chainDic[7] = [0, 5, 7].
                    var chainSetting = (JObject)JsonConvert.DeserializeObject(joinSetting);
                    foreach (var property in chainSetting.Properties()) {
                        var key = Convert.ToInt32(property.Name);
                        var chainIds = new List<int>();
                        foreach (var chainId in property.Values()) {
                            chainIds.Add(Convert.ToInt32(chainId));
                        }
                        chainDic.Add(key, chainIds);
                    }
                }
            }
            foreach (var categoryId in categoryIdList) {
                if (categoryId == mainCategoryId) {
                    continue;
                }
                // Fields of joined categories are selected unqualified as c{ID}. An Id-type
                // pattern instead selects the joined table's ID as c{ID} and its server_identity
                // as c{categoryId}rowid, the names makeIntelligenceFullThin reads.
                var currentPats = pats.Where(x => x.categoryId == categoryId).ToList();
                foreach (var pat in currentPats) {
                    if (pat.pTypeId == (int)PropertyType.Id) {
                        selectList.AppendFormat(" ,CyvaVel_{0}.ID as c{1} ,CyvaVel_{0}.server_identity as c{0}rowid ", categoryId, pat.ID);
                    } else {
                        selectList.AppendFormat(" ,c{0} ", pat.ID);
                    }
                }
                var chain = new List<int>();
                if (chainDic.ContainsKey(categoryId)) {
                    chain = chainDic[categoryId];
                } else {
                    // chainJoins fills chain through its ref parameter; if the chain ends with two
                    // or fewer ids, no join is added for this category.
                    chainJoins(mainCategoryId, categoryId, viewJoins, ref   chain);
                }
                // A chain starts with a 0 placeholder, so joining starts at index 2: a direct join,
                // e.g. [0, 1, 5], adds one left join, and each later pair (i-1, i) adds one.
                if (chain.Count > 2) {
                    for (int i = 2; i < chain.Count; i++) {
                        // chainJoins follows links in either direction, so a link stored either way
                        // between the pair counts.
                        var link = viewJoins.FirstOrDefault(x => (x.categoryId == chain[i - 1] && x.joinCategoryId == chain[i]) || (x.joinCategoryId == chain[i - 1] && x.categoryId == chain[i]));
                        // If no viewJoin matches the pair, link is null and this line throws.
                        var joinPat = pats.FirstOrDefault(x => x.ID == link.joinPatternId);
                        // A link whose joinPatternId matches no pattern adds no join for this
                        // step.
                        if (joinPat != null) {
                            // A link stored from the previous category joins its joinCategoryId;
                            // one stored the other way joins its categoryId.
                            if (chain[i - 1] == link.categoryId) {
                                // An Id-type joining field is compared with the joined table's
                                // server_identity; otherwise two fields are compared by column
                                // name. For example, link categoryId 5, joinCategoryId 7, baseId
                                // 12 and joinPatternId 30 of another type give " left join
                                // CyvaVel_7 on c12 = c30 ".
                                if (joinPat.pTypeId == (int)PropertyType.Id) {
                                    fromClause.Append(string.Format(" left join CyvaVel_{0} on c{1} = {2} ", link.joinCategoryId, link.baseId, "CyvaVel_" + link.joinCategoryId + ".server_identity"));
                                } else {
                                    fromClause.Append(string.Format(" left join CyvaVel_{0} on c{1} = c{2} ", link.joinCategoryId, link.baseId, link.joinPatternId));
                                }
                            } else {
                                if (joinPat.pTypeId == (int)PropertyType.Id) {
                                    fromClause.Append(string.Format(" left join CyvaVel_{0} on c{1} = {2} ", link.categoryId, link.joinPatternId, "CyvaVel_" + link.categoryId + ".server_identity"));
                                } else {
                                    fromClause.Append(string.Format(" left join CyvaVel_{0} on c{1} = c{2} ", link.categoryId, link.joinPatternId, link.baseId));
                                }
                            }
                        }
                    }
                }
            }
            return "select " + selectList.ToString() + fromClause.ToString();
        }
        /// <summary>
        /// Appends each condition's category id not already present, keeping the given order so the
        /// main id stays first; "5,7" with conditions on 7 and 9 gives "5,7,9". A condition with a
        /// null categoryId throws.
        /// </summary>
        protected string newCategoryIds(string categoryIds, List<SearchCondition> lsc) {
            var idTexts = categoryIds.Split(',');
            var categoryIdList = idTexts.Select(x => Convert.ToInt32(x)).ToList();
            foreach (var sc in lsc) {
                if (!categoryIdList.Contains(sc.categoryId.Value)) {
                    categoryIdList.Add(sc.categoryId.Value);
                }
            }
            return string.Join(",", categoryIdList);
        }
        /// <summary>
        /// Mutates and returns the given list: for each condition whose category has no field in it
        /// yet, adds the pattern with the matching name. A missing match adds null.
        /// </summary>
        protected List<CooItemPatternDTO> newViewPats(List<CooItemPatternDTO> viewPats, List<SearchCondition> lsc) {
            foreach (var sc in lsc) {
                // The test !(x > 0) is also true for a null categoryId, so null, zero and negative
                // ids are skipped. Once a category has a field in the list, later conditions on it
                // are skipped too.
                if (viewPats.Any(x => x.categoryId == sc.categoryId) || !(sc.categoryId > 0)) continue;
                var namedPat = pats.FirstOrDefault(x => x.categoryId == sc.categoryId && x.pName == sc.pName);
                viewPats.Add(namedPat);
            }
            return viewPats;
        }
        /// <summary>
        /// Forwards to the three-argument overload with false as its last argument.
        /// </summary>
        public string selectBuilding(List<CooItemPatternDTO> viewPats, int? mainCategoryId) {
            return selectBuilding(viewPats, mainCategoryId, false);
        }
    }
}
