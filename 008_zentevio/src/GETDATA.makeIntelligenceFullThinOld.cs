/*
 * Builds a DataTable of display rows from item records. It adds one typed column per pattern,
 * named "__c" plus the pattern ID, then a server_identity column, then one row per record in
 * listCooItemRet. Each cell comes from the record itself or, for a pattern of another category,
 * from a record in listCooItemOther found through viewJoins. Along the way some pattern types feed
 * their values into the caller's listAtt, listUsers and listStatus. The method relies on the
 * class's pats, viewJoins, dev, tool and protect_square, and any exception is logged while the
 * table built so far is still returned.
 */
using System;
using System.Collections.Generic;

using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.BIZHelper;
using System.Linq;
using Newtonsoft.Json;
using System.Data;






namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
      

        /// <summary>
        /// Columns come from listPatterns and rows from listCooItemRet. Each source record holds
        /// its values in a row indexed by "c" plus the pattern ID. pTypeId picks both the column
        /// type and how the cell is filled. The three ref lists are only appended to, so entries
        /// from earlier calls stay and values can repeat; for example, the same user in two rows
        /// adds that user twice.
        /// </summary>
        protected DataTable makeIntelligenceFullThinOld(List<CooItemPatternDTO> listPatterns, List<CooDataTableList> listCooItemRet, List<CooDataTableList> listCooItemOther, ref List<string> listAtt, ref List<string> listUsers, ref List<int?> listStatus)
        {
            // Created before the try so that the catch path still returns whatever columns and
            // rows were added before an exception.
            DataTable result = new DataTable();

            try
            {


                // With dev set, the inputs are logged before any work; the same flag gates the
                // per-pattern logging in the join branches below.
                if (dev)
                {
                    tool.LOG(listPatterns);

                    tool.LOG(listCooItemRet);

                    tool.LOG(listCooItemOther);
                }

                int nTraceLogId = companyId.Value;
                Guid? userId = user.UserId;

                // An empty record list returns a table with no columns at all, not even
                // server_identity, because columns are only added after this check.
                if (listCooItemRet.Count == 0)
                {
                    return result;
                }

                CooItemPatternDTO patSortBack = listPatterns.FirstOrDefault(x => { return x.category_sortBack == true; });




                // Sorting puts columns in ascending pattern ID order and builds a new list, so the
                // caller's listPatterns keeps its order. Pattern IDs must be distinct: a repeated
                // ID repeats a column name, Columns.Add then throws, and the catch returns a table
                // with no rows.
                listPatterns = listPatterns.OrderBy(x => x.ID).ToList();

                foreach (var p in listPatterns)
                {
                    // Output column name; for example, pattern ID 42 gives "__c42". The row loop
                    // computes the same name again, so both places must stay in step.
                    string colName = "__c" + p.ID;

                    switch (p.pTypeId)
                    {
                        case 1:
                        case 21:
                             {
                                result.Columns.Add(colName, typeof(Boolean));
                                break;
                            }
                        case 3:
                        case 16:
                             {
                                result.Columns.Add(colName, typeof(Int32));
                                break;
                            }
                        case 18:
                            {
                                // Besides its own text column, type 18 adds the fixed-name columns
                                // rootId, treeIndex, depth, treeNode and treeText. Because these
                                // names are fixed, a second type-18 pattern makes Columns.Add
                                // throw DuplicateNameException, which the catch logs.
                                result.Columns.Add(colName, typeof(string));
                                result.Columns.Add("rootId", typeof(Guid));
                                result.Columns.Add("treeIndex", typeof(float));
                                result.Columns.Add("depth", typeof(Int32));
                                // treeNode and treeText get the DataColumn default type, string.
                                result.Columns.Add("treeNode");
                                result.Columns.Add("treeText");
                                break;
                            }
                        case 4:
                            {
                                result.Columns.Add(colName, typeof(Decimal));
                                break;
                            }
                        case 22:
                        case 23:
                            {
                                result.Columns.Add(colName, typeof(Guid));
                                break;
                            }
                        case 6:
                            {
                                result.Columns.Add(colName, typeof(DateTime));
                                break;
                            }
                        // Type 17 gets a string column here, but the row switch writes nothing for
                        // it, so that column stays DBNull in every row.
                        case 2:
                        case 5:
                        case 7:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 17:
                        case 19:
                        case 20:
                        case 24:
                        case 26:
                            {
                                result.Columns.Add(colName, typeof(string));

                                break;
                            }
                        // Types with no column here (for example 15) write no cell below.
                        default:
                            {
                                break;
                            }
                    }
                }

                // Added after all pattern columns. It holds each record's server_identity, the
                // same value used below to match linked records in listCooItemOther.
                result.Columns.Add("server_identity", typeof(Guid));

                foreach (var ci in listCooItemRet)
                {
                    // NewRow leaves every column DBNull, so any cell a case skips with continue
                    // stays DBNull in the output.
                    DataRow row = result.NewRow();

                    foreach (var p in listPatterns)
                    {
                        
                        string colName = "__c" + p.ID;

                        bool knownPattern = true;


                        // knownPattern is false for a pattern whose ID is not in pats. Most types
                        // then leave their cell empty, but types 10, 11, 13, 19, 20, 26 and 2
                        // still write it.
                        if (!pats.Any(x => x.ID == p.ID))
                            knownPattern = false;

                        // For a pattern in the row's own category the value comes from ci itself,
                        // and sourceRecord is never reset in that case.
                        CooDataTableList sourceRecord = ci;

                        // A pattern from another category takes its value from a linked record.
                        // sourceRecord is reset to null so that with no match the guarded types skip the
                        // cell.
                        if (p.categoryId != ci.categoryId)
                        {

                            if (dev)
                            {
                                tool.LOG(p);

                                tool.LOG("join Category pattern");
                            }

                            sourceRecord = null;

                            // The compound-join test only decides which branch runs. In both
                            // branches the join that is found has categoryId2 equal to
                            // p.categoryId.
                            if (viewJoins.Any(x => x.categoryId2 == p.categoryId && x.pTypeId1 == 3 && x.pTypeId2 == 2 && x.isOneToOne == true && x.compoundJoin == true))
                            {


                                CooViewJoinDTO compoundJoin = viewJoins.Find(x => x.categoryId2 == p.categoryId && x.pTypeId1 == 3 && x.pTypeId2 == 2 && x.isOneToOne == true && x.compoundJoin == true);
                                // A non-compound join whose first type is 3, 17 or 2 replaces the
                                // compound join when both exist. Both were found with categoryId2
                                // equal to p.categoryId, so the lookup below uses the same filter
                                // either way.
                                CooViewJoinDTO plainJoin = viewJoins.Find(x => x.categoryId2 == p.categoryId   && (x.pTypeId1 == 3 || x.pTypeId1 == 17 || x.pTypeId1 == 2) && x.pTypeId2 == 2 && x.isOneToOne == true && x.compoundJoin != true);

                                if (plainJoin != null)
                                {
                                    compoundJoin = plainJoin;
                                }

                                // Takes records of the pattern's category that share ci's
                                // server_identity, and uses the first one in listCooItemOther
                                // order. For example, if ci has identity X and two records of p's
                                // category also have X, the earlier one supplies the value.
                                var linked = listCooItemOther.Where(other => other.categoryId == compoundJoin.categoryId2 && other.server_identity == ci.server_identity).ToList();

                                if (linked.Count > 0)
                                {
                                    sourceRecord = linked[0];
                                }

                            }

                            else
                            {
                                // Without a compound join, the first record of p's category is
                                // used with no server_identity match. Every row therefore takes
                                // this pattern's value from that same record.
                                var linked = listCooItemOther.Where(other => other.categoryId == p.categoryId).ToList();

                                if (linked.Count > 0)
                                {
                                    sourceRecord = linked[0];
                                }
                            }

                        }


                        switch (p.pTypeId)
                        {
                            case 18://任务树
                                {
                                    if (sourceRecord == null || !knownPattern)
                                    {
                                        continue;
                                    }

                                    // depth, rootId and treeIndex come from the current row ci,
                                    // not from the linked record sourceRecord.
                                    if (ci.depth != null)
                                        row["depth"] = ci.depth.Value;
                                    else row["depth"] = DBNull.Value;

                                    if (ci.rootId != null)
                                    {
                                        row["rootId"] = ci.rootId.Value;
                                    }
                                    else
                                    {
                                        row["rootId"] = DBNull.Value;
                                    }

                                    if (ci.treeIndex != null)
                                        row["treeIndex"] = ci.treeIndex.Value;
                                    else row["treeIndex"] = DBNull.Value;

                                    // ToString turns a DBNull source cell into an empty string, so
                                    // these three columns hold "" rather than DBNull. The source
                                    // row must have treeNode and treeText columns, or indexing
                                    // throws and the catch ends the build.
                                    row[colName] = sourceRecord.row["c" + p.ID].ToString();
                                    row["treeNode"] = sourceRecord.row["treeNode"].ToString();
                                    row["treeText"] = sourceRecord.row["treeText"].ToString();

                                    break;
                                }
                            case 3:
                                {
                                    if (sourceRecord == null || !knownPattern)
                                    {
                                        continue;
                                    }
                                    row[colName] = sourceRecord.row["c" + p.ID];
                                    break;
                                }
                            case 16:
                                {
                                    if (sourceRecord == null || !knownPattern)
                                    {
                                        continue;
                                    }
                                    // Type 16 writes the source record's own ID, not a cell value,
                                    // so a linked record yields the linked record's ID.
                                    row[colName] = sourceRecord.ID;//整数
                                    break;
                                }
                            case 1://复选框
                            case 21:
                                 {
                                    if (!knownPattern || sourceRecord == null)
                                    {
                                        continue;
                                    }

                                    row[colName] = sourceRecord.row["c" + p.ID];
                                    break;
                                }
                            // Types 10, 20 and 19 do not check knownPattern; a cross-category
                            // pattern with no linked record leaves the cell empty.
                            case 10://关联主名
                                {
                                    if (sourceRecord == null) continue;
                                    // Example: a cell "a1,a2" is written as is and adds "a1" and
                                    // "a2" to listAtt, while an empty cell becomes "[]" and adds
                                    // nothing. Split keeps empty pieces, so "a1,,a2" also adds an
                                    // empty string.
                                    row[colName] = sourceRecord.row["c" + p.ID] == DBNull.Value ? "[]" : sourceRecord.row["c" + p.ID];

                                    if (sourceRecord.row["c" + p.ID] != DBNull.Value)
                                        listAtt.AddRange(sourceRecord.row["c" + p.ID].ToString().Split(','));
                                    break;
                                }
                            case 15://归档附件
                                {
                                    break;
                                }
                            case 11://附件
                                {
                                    if (sourceRecord == null) continue;
                                    // Unlike type 10, the whole cell text goes into listAtt as one
                                    // entry, with no splitting on commas.
                                    row[colName] = sourceRecord.row["c" + p.ID];
                                    if (sourceRecord.row["c" + p.ID] != DBNull.Value)
                                    {
                                        listAtt.Add(sourceRecord.row["c" + p.ID].ToString());
                                    }
                                    break;
                                }
                            // Breaking here leaves the type-17 string column at DBNull and keeps
                            // the default case from copying a value into it.
                            case 17:
                                {
                                    break;
                                }
                            case 23:
                            case 22:
                                {
                                    if (!knownPattern || sourceRecord == null)
                                    {
                                        continue;
                                    }

                                    row[colName] = sourceRecord.row["c" + p.ID];

                                    break;
                                }
                            case 20:
                                {
                                    if (sourceRecord == null) continue;
                                    // Each comma-separated piece is parsed with Convert.ToInt32,
                                    // so "1,3" adds 1 and 3 to listStatus. A piece that is not a
                                    // whole number, including the empty piece from "1,", throws
                                    // FormatException, and the catch keeps only the rows already
                                    // added.
                                    row[colName] = sourceRecord.row["c" + p.ID] == DBNull.Value ? "[]" : sourceRecord.row["c" + p.ID];

                                    if (sourceRecord.row["c" + p.ID] != DBNull.Value)
                                    {
                                        listStatus.AddRange(sourceRecord.row["c" + p.ID].ToString().Split(',').Select(c => (int?)Convert.ToInt32(c)).ToList());
                                    }
                                    break;
                                }
                            case 19: //多人主名
                                {
                                    if (sourceRecord == null) continue;
                                    row[colName] = sourceRecord.row["c" + p.ID] == DBNull.Value ? "[]" : sourceRecord.row["c" + p.ID];

                                    if (sourceRecord.row["c" + p.ID] != DBNull.Value)
                                    {
                                        // User values are split like type 10 and added as strings
                                        // to listUsers, whereas type 12 below adds exactly one
                                        // user per cell.
                                        listUsers.AddRange(sourceRecord.row["c" + p.ID].ToString().Split(','));
                                    }
                                    break;
                                }
                            case 13://状态
                                {
                                    if (sourceRecord == null) continue;
                                    row[colName] = sourceRecord.row["c" + p.ID];

                                    if (sourceRecord.row["c" + p.ID] != DBNull.Value)
                                    {
                                        // Adds the single cell value to listStatus, so a
                                        // non-numeric cell makes Convert.ToInt32 throw and the
                                        // catch ends the build. A DBNull cell is written as DBNull
                                        // and adds nothing.
                                        listStatus.Add(Convert.ToInt32(sourceRecord.row["c" + p.ID]));
                                    }
                                    break;
                                }
                            case 26://下拉
                                {
                                    if (sourceRecord == null) continue;
                                    // Copied as stored, and no list is updated.
                                    row[colName] = sourceRecord.row["c" + p.ID];
                                    break;
                                }
                            case 2: //选项
                                {
                                    if (sourceRecord == null) continue;
                                    row[colName] = sourceRecord.row["c" + p.ID];

                                    if (sourceRecord.row["c" + p.ID] != DBNull.Value)
                                    {
                                        // Same handling as type 13. listStatus therefore mixes
                                        // values from types 2, 13 and 20 with no marker of their
                                        // source.
                                        listStatus.Add(Convert.ToInt32(sourceRecord.row["c" + p.ID]));
                                    }
                                    break;
                                }


                            case 12://人名

                                {
                                    if (!knownPattern || sourceRecord == null)
                                    {
                                        continue;
                                    }
                                    Guid? cellUserId = new Guid?(Guid.Empty);

                                    // An empty cell becomes Guid.Empty, and that text is still
                                    // added to listUsers, so rows without a user contribute an
                                    // entry. A cell that is not valid Guid text makes the
                                    // constructor throw FormatException, ending the build in the
                                    // catch.
                                    cellUserId = new Guid?(sourceRecord.row["c" + p.ID] != DBNull.Value ? new Guid(sourceRecord.row["c" + p.ID].ToString()) : Guid.Empty);
                                    // Stored as text in the string column; a Guid? with a value
                                    // prints as the plain Guid text.
                                    row[colName] = cellUserId.ToString();

                                    listUsers.Add(cellUserId.ToString());
                                    break;
                                }
                            case 4: // 数字
                                {
                                    if (!knownPattern || sourceRecord == null)
                                    {
                                        continue;
                                    }
                                    row[colName] = sourceRecord.row["c" + p.ID];
                                    break;
                                }
                            case 7://文本
                                {
                                    if (!knownPattern || sourceRecord == null)
                                    {
                                        continue;
                                    }
                                    // A DBNull cell becomes an empty string without calling
                                    // protect_square; any other value goes through protect_square
                                    // as text.
                                    row[colName] = sourceRecord.row["c" + p.ID] == DBNull.Value ? String.Empty : protect_square(sourceRecord.row["c" + p.ID].ToString());
                                    break;
                                }

                            case 24:
                                {
                                    if (!knownPattern || sourceRecord == null)
                                    {
                                        continue;
                                    }

                                    string address = string.Empty;
                                    // The address, city and coordinates are joined into JSON by
                                    // hand; address and city are written as escaped JSON strings.
                                    // Null coordinates become empty strings, for example
                                    // "longitude":"".
                                    address = sourceRecord.row["c" + p.ID] != DBNull.Value ? sourceRecord.row["c" + p.ID].ToString() : string.Empty;

                                    // City and coordinates come from the record's own fields, not
                                    // from its cell row.
                                    string city = sourceRecord.city;
                                    decimal? longitude = sourceRecord.longitude;
                                    decimal? latitude = sourceRecord.latitude;

                                    // JsonConvert.ToString adds the surrounding quotes and
                                    // escapes. The coordinates are quoted by hand, so they are
                                    // JSON strings: latitude 31.2 gives "latitude":"31.2". Their
                                    // text follows the current culture's number format.
                                    string jsonForLocationMap = "{\"address\":" + JsonConvert.ToString(address) + ",\"city\":" + JsonConvert.ToString(city ?? string.Empty) + ",\"longitude\":\"" + longitude + "\",\"latitude\":\"" + latitude + "\"}";

                                    row[colName] = jsonForLocationMap; 

                                    break;
                                }
                            case 5: //其他
                                {


                                    // Type 5 requires a known pattern but, unlike the other
                                    // guarded types, still runs when sourceRecord is null.
                                    if (!knownPattern)
                                    {
                                        continue;
                                    }

                                    // Type 5 from another category finds its value through the
                                    // join graph on its own, so a sourceRecord of null is allowed here.
                                    if (p.categoryId != ci.categoryId)
                                    {
                                        if (dev)
                                        {
                                            tool.LOG(p);

                                            tool.LOG("other Category pattern");
                                        }

                                        // Only one-to-one joins whose first type is 3 and second
                                        // type is 5 start this branch. Unlike the test used for
                                        // the other types above, this one does not check
                                        // compoundJoin.
                                        if (viewJoins.Any(x => x.categoryId2 == p.categoryId && x.pTypeId1 == 3 && x.pTypeId2 == 5 && x.isOneToOne == true))
                                        {
                                            CooViewJoinDTO oneToOneJoin = viewJoins.Find(x => x.categoryId2 == p.categoryId && x.pTypeId1 == 3 && x.pTypeId2 == 5 && x.isOneToOne == true);

                                            // As above, a non-compound join whose first type is 2,
                                            // 3 or 17 replaces the first match when one exists.
                                            // Here the choice matters, because its nRelation
                                            // decides which lookup runs.
                                            var plainJoin = viewJoins.Find(x => x.categoryId2 == p.categoryId && (x.pTypeId1 == 2 || x.pTypeId1 == 3 || x.pTypeId1 == 17) && x.pTypeId2 == 5 && x.isOneToOne == true && x.compoundJoin != true);

                                            if (plainJoin != null)
                                            {
                                                oneToOneJoin = plainJoin;
                                            }

                                            // For nRelation 2 or 3 the linked record is looked up
                                            // in ci's own category; for nRelation 1, in p's
                                            // category. Only the first match for the current row
                                            // is used.
                                            if (oneToOneJoin.nRelation == 2 || oneToOneJoin.nRelation == 3)
                                            {
                                                // Both joins were found with isOneToOne true, so the
                                                // join key is always candidate.server_identity. The
                                                // filters keep records of ci's category with type 3,
                                                // property "server_identity" and the same
                                                // server_identity as ci.
                                                var linkedRecords =

                                                    (from other in listCooItemOther
                                                     join candidate in listCooItemRet on other.server_identity equals (oneToOneJoin.isOneToOne == true ? candidate.server_identity : null)
                                                     where other.pTypeId == 3 && other.property == "server_identity" && other.categoryId == ci.categoryId && candidate.server_identity == ci.server_identity
                                                     select other).ToList();

                                                // With no match the cell is not set here. It stays
                                                // DBNull until the protect_square step below, which
                                                // receives an empty string for it.
                                                if (linkedRecords.Count() > 0)
                                                {
                                                    string cellText = string.Empty;

                                                    if (linkedRecords.ToList()[0].row["c" + p.ID] != DBNull.Value)
                                                    {
                                                        cellText = linkedRecords.ToList()[0].row["c" + p.ID].ToString();
                                                    }

                                                    row[colName] = cellText;
                                                }
                                            }

                                            else if (oneToOneJoin.nRelation == 1)
                                            {
                                                // Same query as above, except that the linked record
                                                // must be in p's category rather than ci's.
                                                var linkedRecords =

                                                    (from other in listCooItemOther
                                                     join candidate in listCooItemRet on other.server_identity equals (oneToOneJoin.isOneToOne == true ? candidate.server_identity : null)
                                                     where other.pTypeId == 3 && other.property == "server_identity" && other.categoryId == p.categoryId && candidate.server_identity == ci.server_identity
                                                     select other).ToList();

                                                if (linkedRecords.Count() > 0)
                                                {
                                                    string cellText = string.Empty;

                                                    if (linkedRecords.ToList()[0].row["c" + p.ID] != DBNull.Value)
                                                    {
                                                        cellText = linkedRecords.ToList()[0].row["c" + p.ID].ToString();
                                                    }

                                                    row[colName] = cellText;
                                                }
                                            }


                                        }
                                        else
                                        {
                                            // Without a one-to-one join the join graph is
                                            // searched. Joins touching ci's category and joins
                                            // touching p's category are compared on their own
                                            // categoryId, and any common value allows a link
                                            // through intermediate records.
                                            var rowCategoryJoins = viewJoins.Where(v => v.categoryId1 == ci.categoryId || v.categoryId2 == ci.categoryId).ToList();
                                            var patternCategoryJoins = viewJoins.Where(v => v.categoryId1 == p.categoryId || v.categoryId2 == p.categoryId).ToList();

                                            // Every pair is tested, so a shared categoryId can
                                            // appear more than once; the code only checks whether
                                            // the list is empty.
                                            var sharedCategoryIds = (from j1 in rowCategoryJoins
                                                      from j2 in patternCategoryJoins
                                                      where j1.categoryId == j2.categoryId
                                                      select j1.categoryId).ToList();

                                            if (sharedCategoryIds.Count > 0)
                                            {
                                                // The intermediate records have type 17 and property
                                                // "nCategoryId", share ci's server_identity, and lie
                                                // in a category that one of p's joins touches.
                                                var linked = listCooItemOther.Where(other => other.pTypeId == 17 && other.property == "nCategoryId" && other.server_identity == ci.server_identity
                                                    && patternCategoryJoins.Any(v => v.categoryId1 == other.categoryId || v.categoryId2 == other.categoryId)).ToList();

                                                // Collects every record of p's category whose
                                                // server_identity equals that of any intermediate
                                                // record, so two intermediates with the same
                                                // identity list the same record twice.
                                                var linkedRecords =
                                                    (from candidate in linked
                                                     from other in listCooItemOther
                                                     where other.categoryId == p.categoryId && other.server_identity == candidate.server_identity
                                                     select other).ToList();

                                                if (linkedRecords.Count > 0)
                                                {
                                                    string cellText = string.Empty;
                                                    // Non-empty values are joined with commas and then
                                                    // trimmed. For example, "A", DBNull, "B" gives
                                                    // "A,B," and then "A,B". A comma at the very start
                                                    // of the first value or the end of the last is
                                                    // trimmed too, and all-DBNull gives "".
                                                    foreach (var q in linkedRecords)
                                                    {
                                                        if (q.row["c" + p.ID] != DBNull.Value)
                                                        {
                                                            cellText += q.row["c" + p.ID].ToString() + ",";
                                                        }
                                                    }
                                                    cellText = cellText.Trim(',');

                                                    row[colName] = cellText;
                                                }
                                            }
                                            else
                                            {
                                                // With no shared category the value falls back to
                                                // sourceRecord, the record found by the general
                                                // cross-category lookup above. If there is none, the
                                                // cell is an empty string; a DBNull cell also gives
                                                // "" through ToString.
                                                string cellText = string.Empty;
                                                if (sourceRecord != null)
                                                    cellText = sourceRecord.row["c" + p.ID].ToString();

                                                row[colName] = cellText;
                                            }
                                        }

                                        // Every cross-category path ends here, so a DBNull cell,
                                        // including one that no branch above wrote, reaches
                                        // protect_square as an empty string.
                                        row[colName] = protect_square(row[colName].ToString());
                                    }

                                    else
                                    {
                                        string cellText = string.Empty;
                                        if (sourceRecord != null)
                                        {
                                            // For the same category a null sourceRecord leaves the cell
                                            // DBNull instead of an empty string.
                                            cellText = sourceRecord.row["c" + p.ID] != DBNull.Value ? sourceRecord.row["c" + p.ID].ToString() : string.Empty;

                                            row[colName] = protect_square(cellText);
                                        }
                                    }
                                    break;
                                }

                            case 6: //日期
                                {
                                    if (!knownPattern || sourceRecord == null)
                                    {
                                        continue;
                                    }
                                    row[colName] = sourceRecord.row["c" + p.ID];
                                    // && binds tighter than ||. The value is copied unformatted
                                    // when the pattern's property contains "type" (case-sensitive)
                                    // or when the cell is DBNull; otherwise it is reduced to
                                    // year-month-day text.
                                    if (!String.IsNullOrWhiteSpace(p.property) && p.property.IndexOf("type") >= 0 || sourceRecord.row["c" + p.ID] == DBNull.Value)
                                    {
                                        row[colName] = sourceRecord.row["c" + p.ID];
                                    }
                                    else
                                    {
                                        // A value that Convert.ToDateTime cannot read throws, and
                                        // the catch ends the build with the rows added so far.
                                        row[colName] = Convert.ToDateTime(sourceRecord.row["c" + p.ID]).ToString("yyyy-MM-dd");
                                    }
                                    break;
                                }
                            default:
                                {
                                    // Unknown types with no pattern, no linked record or no
                                    // column are skipped. Here break and continue act the same,
                                    // since nothing follows the switch in the loop.
                                    if (!knownPattern || sourceRecord == null || !result.Columns.Contains(colName))
                                    {
                                        break;
                                    }
                                    row[colName] = sourceRecord.row["c" + p.ID];
                                    break;
                                }
                        }
                    }


                    // A record whose server_identity is null throws at .Value. That row is then
                    // not added, and the catch returns the rows built so far.
                    row["server_identity"] = ci.server_identity.Value;
                    // The row joins the table only after all patterns are done, so a failure
                    // partway through a row never leaves a partial row in the table.
                    result.Rows.Add(row);
                }

            }
            catch (Exception ex)
            {
                // Any failure is only logged. The caller gets back the partly built table, plus
                // whatever the ref lists gained, with no sign of the error.
                tool.LOG(ex);
            }

            return result;

        }
    }
}
