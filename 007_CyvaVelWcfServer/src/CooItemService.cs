/*
 * Applies a batch of field edits to CooItem records of one category for the current company, after
 * a page permission check. Field values live either in a dedicated column named by
 * IndexColumnMapping or inside tag-set strings of the form "<patternId:value/>" held in columns
 * such as stringSET, intSET or boolSET. The first pass writes values that several records share,
 * with one SQL UPDATE per (pattern, value) pair over all matching IDs. The second pass loads each
 * record named in tlist through the ctx context, rewrites its fields in memory and saves it. An
 * empty string means success, and any other text is the refusal message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CyvaVel.Core;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer.ServerCore;
using MIDALOR.COM.SQLWrap;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {
        /// <summary>
        /// 批量更新条目
        /// </summary>
        /// <param name="updateList"></param>
        /// <param name="cateId"></param>
        /// <param name="tlist"></param>
        /// <returns></returns>
        public string bulkUpdateItem(Dictionary<int, List<ItemValuePair>> updateList, int cateId,
            List<ListItemValuePair> tlist, int pageId)
        {
            // The permission check comes before any read or write, so a refused call touches
            // nothing and returns the message instead of the empty success string.
            if (!CheckPageAuth(pageId))
            {
                return "没有权限";
            }
            // Patterns with isSortStatistic of zero or more count as indexed. For integer,
            // decimal, datetime and user types in both passes, an indexed pattern is written to
            // its own column named by sortDic instead of into a tag-set string. Every indexed id
            // that arrives must therefore have an entry in sortDic, because sortDic[key] throws
            // KeyNotFoundException for a missing key.
            var indexedPatternIds = SCS.ListCompanyCategoryPatterns(companyId, cateId).Where(x => x.isSortStatistic >= 0).Select(y => y.ID).ToList();

            // sortDic maps a pattern id to a column name. The name is pasted into SQL in the first
            // pass and looked up as a CooItem property by reflection in the second, so it must be
            // valid for both.
            var sortDic = SCS.IndexColumnMapping(companyId, cateId);


            //编号 to id
            var idDic = new Dictionary<int, int>();
            var extraSql = string.Empty;
            {
                // idDic turns the caller's keys into database IDs for the SQL pass only. The tlist
                // pass looks records up by indexId instead.
                idDic = UnMappingDictionaryIds(updateList.Keys.ToList(), cateId);
                // An empty list of an anonymous type is built so rows can be added with Add. The
                // Select never runs because the source is empty. Flattening gives one row per
                // (record key, pair), so a record with three pairs yields three rows.
                var entries = Enumerable.Empty<object>().Select(r => new { key = 0, patId = 0, ptyeId = 0, value = (object)null }).ToList();
                //批量
                foreach (var item in updateList)
                {
                    foreach (var pair in item.Value)
                    {
                        entries.Add(new { key = item.Key, patId = pair.patternId, ptyeId = pair.ptyeId, value = pair.value });
                    }
                }

                // Keeps pattern ids that occur in more than one row, whatever their values. A
                // pattern sent for a single record never reaches the SQL pass.
                var repeatkeys = (from x in entries
                                  group x by x.patId into g
                                  select new { Key = g.Key, Count = g.Count() } into z
                                  where z.Count > 1
                                  select z);

                var sharedValues = Enumerable.Empty<object>().Select(r => new { key = 0, value = (object)null }).ToList();

                // For each repeated pattern, rows are grouped by value using object equality and
                // only values used by two or more rows are kept. Example: keys 1 and 2 set pattern
                // 5 to "a" and key 3 sets it to "b". Pattern 5 has three rows, "a" has two and "b"
                // has one, so sharedValues gets only (5, "a") and the "b" row is not written here.
                foreach (var repeatkey in repeatkeys)
                {
                    foreach (var sharedValue in
                            from y in entries where y.patId == repeatkey.Key group y by y.value into g select new { Key = g.Key, Count = g.Count() } into z where z.Count > 1 select z)
                    {
                        sharedValues.Add(new { key = repeatkey.Key, value = sharedValue.Key });
                    }
                }

                // sharedEntries keeps only the entries whose (patternId, value) pair appears in sharedValues,
                // so each sharedValues row maps back to the record keys that asked for that exact value.
                var sharedEntries = entries.SelectMany(c => sharedValues, (c, d) => new { c, d }).Where(a => a.c.patId == a.d.key && Equals(a.c.value, a.d.value)).Select(a => a.c).ToList();

                // This list is not filtered by isSortStatistic, so the type of any pattern in the
                // category can be resolved, not just the type of an indexed one.
                var patterns = SCS.ListCompanyCategoryPatterns(companyId, cateId);
                foreach (var sharedValue in sharedValues)
                {
                    var recordKeys = sharedEntries.Where(c => c.patId == sharedValue.key && Equals(c.value, sharedValue.value)).Select(x => x.key).ToList();
                    // "itemIds" is built from the mapped database IDs, not the caller's keys. A key
                    // missing from idDic is silently dropped, and if none match, "itemIds" may be empty
                    // and the IN clause would have nothing to select.
                    var itemIds = idDic.Where(c => recordKeys.Contains(c.Key)).Select(c => c.Value).ToList().MakeIds();
                    // Find returns null for an id that is not among this category's patterns, and
                    // reading pTypeId would then throw. Each pattern id in updateList must
                    // therefore belong to cateId.
                    var patternType = (int)patterns.Find(n => n.ID == sharedValue.key).pTypeId;
                    var tag = new StringBuilder();
                    // Each shared value issues its own UPDATE over all its IDs. Pattern types with
                    // no case here are skipped without error.
                    switch (patternType)
                    {
                        case 1:  //bool
                        case 17: //Tag
                            tag = new StringBuilder();
                            // The tag is built from the raw value, so a boxed bool formats as
                            // "True" or "False".
                            tag.AppendFormat("<{0}:{1}/>", sharedValue.key, sharedValue.value);
                            var column = string.Empty;
                            // For the two types that reach this point, type 1 writes to boolSET
                            // and type 17 writes to tagSET.
                            switch (patternType)
                            {
                                case 1: column = "boolSET"; break;
                                case 17: column = "tagSET"; break;
                                case 5: column = "stringSET"; break;
                                case 7: column = "wikiSET"; break;
                                case 19: column = "userGroupSET"; break;
                                case 20: column = "statGroupSET"; break;
                                default: column = "boolSET"; break;
                            }
                            var parameters = new List<SqlParameter>();
                            parameters.Add(new SqlParameter("@data", tag.ToString()));
                            // The pattern matches the first "<key:…/>" tag that has no earlier tag
                            // with the same key before it, or else the end of the string when no
                            // such tag exists. The effect is to replace the first tag or to append
                            // one. Example: key 5 with "<3:x/><5:old/>" becomes "<3:x/><5:new/>",
                            // and key 7 with the same string becomes "<3:x/><5:old/><7:new/>".
                            // "<15:" does not match key 5, because the "<" must come right before
                            // the digits. The companyId filter limits the write to the current
                            // company.
                            DataProvider.ExecuteSql("update  [dbo].[CooItem] set " + column + "= [dbo].[ufn_RegExReplace](" + column + ",'(?<!<" + sharedValue.key + ":[^>]*/>.*)(<" + "" + sharedValue.key + ":[^>]*/>|$)',@data ,1) where ID in (" + itemIds + ")  and companyId =" + companyId + "", dbString(), parameters.ToArray());
                            break;
                        case 21://公开成员 public col
                            // A null value writes nothing. A value whose text equals "true" in any
                            // letter case stores true, and every other non-null value stores
                            // false.
                            if (sharedValue.value != null)
                            {
                                var isPublic = "true";
                                if (sharedValue.value.ToString().ToLower() != "true")
                                {
                                    isPublic = "false";
                                }
                                DataProvider.ExecuteSql("update  [dbo].[CooItem] set  isPublic= '" + isPublic + "' where ID in (" + itemIds + ")  and companyId =" + companyId + "", dbString(), new SqlParameter[0]);
                            }
                            break;

                        case 5://字符串
                        case 7: //富文本
                            tag = new StringBuilder();
                            // Text values go through NullToString and then ProtectSpecChar before
                            // they are embedded in the tag. Bool and tag values above are embedded
                            // as they come.
                            tag.AppendFormat("<{0}:{1}/>", sharedValue.key, cs.NullToString(sharedValue.value).ProtectSpecChar());
                            column = string.Empty;
                            switch (patternType)
                            {

                                case 5: column = "stringSET"; break;
                                case 7: column = "wikiSET"; break;

                            }
                            parameters = new List<SqlParameter>();
                            parameters.Add(new SqlParameter("@data", tag.ToString()));
                            DataProvider.ExecuteSql("update  [dbo].[CooItem] set " + column + " = [dbo].[ufn_RegExReplace](" + column + ",'(?<!<" + sharedValue.key + ":[^>]*/>.*)(<" + "" + sharedValue.key + ":[^>]*/>|$)',@data ,1) where ID in (" + itemIds + ")  and companyId =" + companyId + "", dbString(), parameters.ToArray());
                            break;
                        case 2://整数
                        case 3:
                            parameters = new List<SqlParameter>();
                            // An indexed integer pattern overwrites its own column with a typed
                            // parameter. Otherwise the value goes into intSET as a tag, using the
                            // same replace-or-append pattern.
                            if (indexedPatternIds.Contains(sharedValue.key))
                            {
                                parameters.Add(ServerCore.Service.common.MakeParaInt("@data", sharedValue.value));
                                DataProvider.ExecuteSql("update  [dbo].[CooItem] set " + sortDic[sharedValue.key] + "=@data  where ID in (" + itemIds + ")  and companyId =" + companyId + "", dbString(), parameters.ToArray());
                            }
                            else
                            {
                                tag = new StringBuilder();
                                tag.AppendFormat("<{0}:{1}/>", sharedValue.key, sharedValue.value);
                                parameters.Add(ServerCore.Service.common.MakePara2("@data", tag.ToString()));
                                DataProvider.ExecuteSql(
                                    "update  [dbo].[CooItem] set intSET = [dbo].[ufn_RegExReplace](intSET,'(?<!<" +
                                    sharedValue.key + ":[^>]*/>.*)(<" + "" + sharedValue.key + ":[^>]*/>|$)',@data ,1) where ID in (" + itemIds +
                                    ")  and companyId =" + companyId + "", dbString(), parameters.ToArray());
                            }
                            break;
                        case 4:
                            parameters = new List<SqlParameter>();
                            // This follows the integer case: an indexed pattern gets a decimal
                            // parameter in its own column, and any other pattern gets a tag in
                            // floatSET.
                            if (indexedPatternIds.Contains(sharedValue.key))
                            {
                                parameters.Add(ServerCore.Service.common.MakeParaDecimal("@data", sharedValue.value));
                                DataProvider.ExecuteSql("update  [dbo].[CooItem] set " + sortDic[sharedValue.key] + "=@data  where ID in (" + itemIds + ")  and companyId =" + companyId + "", dbString(), parameters.ToArray());
                            }
                            else
                            {
                                tag = new StringBuilder();
                                tag.AppendFormat("<{0}:{1}/>", sharedValue.key, sharedValue.value);
                                parameters.Add(ServerCore.Service.common.MakePara2("@data", tag.ToString()));
                                DataProvider.ExecuteSql(
                                "update  [dbo].[CooItem] set floatSET = [dbo].[ufn_RegExReplace](floatSET,'(?<!<" + sharedValue.key +
                                ":[^>]*/>.*)(<" +
                                "" + sharedValue.key + ":[^>]*/>|$)',@data ,1) where ID in (" + itemIds + ")  and companyId =" + companyId +
                                "", dbString(), parameters.ToArray());
                            }
                            break;
                        case 6:
                            parameters = new List<SqlParameter>();
                            // An indexed datetime pattern gets a DateTime parameter in its own
                            // column. Any other pattern is written as a tag into datetimeSET with
                            // the value's default text form.
                            if (indexedPatternIds.Contains(sharedValue.key))
                            {
                                parameters.Add(ServerCore.Service.common.MakeParaDateTime("@data", sharedValue.value));
                                DataProvider.ExecuteSql("update  [dbo].[CooItem] set " + sortDic[sharedValue.key] + "=@data  where ID in (" + itemIds + ")  and companyId =" + companyId + "", dbString(), parameters.ToArray());
                            }
                            else
                            {
                                tag = new StringBuilder();
                                tag.AppendFormat("<{0}:{1}/>", sharedValue.key, sharedValue.value);
                                parameters.Add(ServerCore.Service.common.MakePara2("@data", tag.ToString()));
                                DataProvider.ExecuteSql("update  [dbo].[CooItem] set datetimeSET = [dbo].[ufn_RegExReplace](datetimeSET,'(?<!<" + sharedValue.key + ":[^>]*/>.*)(<" + "" + sharedValue.key + ":[^>]*/>|$)',@data ,1) where ID in (" + itemIds + ")  and companyId =" + companyId + "", dbString(), parameters.ToArray());
                            }
                            break;

                        case 12://用户
                            parameters = new List<SqlParameter>();
                            // Only values whose text passes IsGuid are written, for both the
                            // indexed and the tag branch. Anything else is skipped without error.
                            if (sharedValue.value != null && sharedValue.value.ToString().IsGuid())
                            {
                                if (indexedPatternIds.Contains(sharedValue.key))
                                {
                                    parameters.Add(ServerCore.Service.common.MakeParaGuid("@data", new Guid(sharedValue.value.ToString())));
                                    DataProvider.ExecuteSql("update  [dbo].[CooItem] set " + sortDic[sharedValue.key] + "=@data  where ID in (" + itemIds + ")  and companyId =" + companyId + "", dbString(), parameters.ToArray());
                                }
                                else
                                {
                                    tag = new StringBuilder();
                                    tag.AppendFormat("<{0}:{1}/>", sharedValue.key, sharedValue.value);
                                    parameters.Add(ServerCore.Service.common.MakePara2("@data", tag.ToString()));
                                    DataProvider.ExecuteSql(
                                   "update  [dbo].[CooItem] set userSET = [dbo].[ufn_RegExReplace](userSET,'(?<!<" + sharedValue.key +
                                   ":[^>]*/>.*)(<" +
                                   "" + sharedValue.key + ":[^>]*/>|$)',@data ,1) where ID in (" + itemIds + ")  and companyId =" +
                                   companyId + "", dbString(), parameters.ToArray());
                                }
                            }
                            break;

                        case 13://workflow

                            parameters = new List<SqlParameter>();
                            // The workflow value is passed to the parameter as it comes, with no
                            // type check. The tlist pass below only accepts values that pass
                            // IsInt.
                            parameters.Add(new SqlParameter("@data", sharedValue.value));
                            DataProvider.ExecuteSql(
                                " update  [dbo].[CooItem] set " +
                                " [workflowId] =@data" +
                                "\t where ID in (" + itemIds + ")  and companyId =" + companyId +
                                "", dbString(), parameters.ToArray());

                            break;
                    }
                }



            }

            // The second pass runs after the SQL pass and works on its own input. It saves once
            // per entry, so entries saved earlier stay saved if a later one throws.
            foreach (var entry in tlist)
            {
                var extraParameters = new List<SqlParameter>();
                // The record is found by indexId, category and company, not through idDic. An
                // entry with no match is skipped without error, and if several rows match only the
                // first is edited.
                var records = ctx.CooItems.Where(x => x.indexId == entry.itemId && x.categoryId == cateId && x.companyId == companyId).ToList();
                if (records.Count != 0)
                {
                    CooItem record = records[0];

                    // Each block below picks pairs of one type from entry.list and applies them in
                    // list order. Two pairs for the same pattern leave the last value: "a" first
                    // writes "<5:a/>", then "b" replaces that tag with "<5:b/>".
                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.txt))//字符串
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.txt).ToList();
                        for (var n = 0; n < queries.Count; n++)
                        {
                            var update = new StringBuilder();
                            update.AppendFormat("<{0}:{1}/>", queries[n].patternId, cs.NullToString(queries[n].value).ProtectSpecChar());
                            // This is the same replace-or-append pattern as the SQL pass, run here
                            // in memory with Regex.Replace. It rewrites only the first tag for the
                            // pattern, or appends one when the string has no tag for it.
                            record.stringSET = Regex.Replace(record.stringSET, "(?<!<" + queries[n].patternId + ":[^>]*/>.*)(<" + "" + queries[n].patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);
                        }
                    }

                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.wikiTxt))//富文本
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.wikiTxt).ToList();
                        for (var n = 0; n < queries.Count; n++)
                        {
                            var update = new StringBuilder();
                            update.AppendFormat("<{0}:{1}/>", queries[n].patternId, cs.NullToString(queries[n].value).ProtectSpecChar());
                            record.wikiSET = Regex.Replace(record.wikiSET, "(?<!<" + queries[n].patternId + ":[^>]*/>.*)(<" + "" + queries[n].patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);
                        }
                    }
                    // Only the first select pair is read. workflowId changes only when that
                    // value's text passes IsInt, and it is left as it was otherwise.
                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.select))//workflow
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.select).ToList();

                        if (queries[0].value != null && queries[0].value.ToString().IsInt())
                        {
                            record.workflowId = Convert.ToInt32(queries[0].value);
                        }
                    }

                    // Bool, tag and group values are embedded with their default text form and
                    // without ProtectSpecChar, as in the SQL pass.
                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.boolean))//bool
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.boolean).ToList();
                        for (var n = 0; n < queries.Count; n++)
                        {
                            var update = new StringBuilder();
                            update.AppendFormat("<{0}:{1}/>", queries[n].patternId, queries[n].value);
                            record.boolSET = Regex.Replace(record.boolSET, "(?<!<" + queries[n].patternId + ":[^>]*/>.*)(<" + "" + queries[n].patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);
                        }
                    }

                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.tag))//17 //Tag
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.tag).ToList();
                        for (var n = 0; n < queries.Count; n++)
                        {
                            var update = new StringBuilder();
                            update.AppendFormat("<{0}:{1}/>", queries[n].patternId, queries[n].value);
                            record.tagSET = Regex.Replace(record.tagSET, "(?<!<" + queries[n].patternId + ":[^>]*/>.*)(<" + "" + queries[n].patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);
                        }
                    }
                    // Group pairs are written into userGroupSET using the same per-pattern
                    // replace.
                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.dTag))//19 //userGroupSET
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.dTag).ToList();
                        for (var n = 0; n < queries.Count; n++)
                        {
                            var update = new StringBuilder();
                            update.AppendFormat("<{0}:{1}/>", queries[n].patternId, queries[n].value);
                            record.userGroupSET = Regex.Replace(record.userGroupSET, "(?<!<" + queries[n].patternId + ":[^>]*/>.*)(<" + "" + queries[n].patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);
                        }
                    }
                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.gTag))//20 //statGroup
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.gTag).ToList();
                        for (var n = 0; n < queries.Count; n++)
                        {
                            var update = new StringBuilder();
                            update.AppendFormat("<{0}:{1}/>", queries[n].patternId, queries[n].value);
                            record.tagSET = Regex.Replace(record.tagSET, "(?<!<" + queries[n].patternId + ":[^>]*/>.*)(<" + "" + queries[n].patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);
                        }
                    }

                    // Integer and slider pairs share one path. A value that is null or fails IsInt
                    // is skipped, and the rest go either to the indexed property or into intSET.
                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.intt || x.ptyeId == (int)PageTypeType.slider))//整数
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.intt || x.ptyeId == (int)PageTypeType.slider).ToList();

                        foreach (var pair in queries)
                        {
                            if (pair.value != null && pair.value.ToString().IsInt())
                            {
                                if (indexedPatternIds.Contains(pair.patternId))
                                {
                                    // The property is named by sortDic, and the value, which IsInt
                                    // passed on its string form, is assigned as an int by reflection.
                                    record.GetType().GetProperty(sortDic[pair.patternId]).SetValue(record, Convert.ToInt32(pair.value), null);
                                }
                                else
                                {
                                    var update = new StringBuilder();
                                    update.AppendFormat("<{0}:{1}/>", pair.patternId, pair.value);
                                    record.intSET = Regex.Replace(record.intSET, "(?<!<" + pair.patternId + ":[^>]*/>.*)(<" + "" + pair.patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);

                                }
                            }
                        }
                    }

                    // A value must pass IsDouble. Indexed patterns then store Convert.ToDecimal of
                    // it, and all others keep the value's text in floatSET.
                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.num))//double
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.num).ToList();

                        foreach (var pair in queries)
                        {
                            if (pair.value != null && pair.value.ToString().IsDouble())
                            {
                                if (indexedPatternIds.Contains(pair.patternId))
                                {
                                    record.GetType().GetProperty(sortDic[pair.patternId]).SetValue(record, Convert.ToDecimal(pair.value), null);
                                }
                                else
                                {
                                    var update = new StringBuilder();
                                    update.AppendFormat("<{0}:{1}/>", pair.patternId, pair.value);
                                    record.floatSET = Regex.Replace(record.floatSET, "(?<!<" + pair.patternId + ":[^>]*/>.*)(<" + "" + pair.patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);

                                }
                            }
                        }
                    }

                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.dt))//datetime
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.dt).ToList();
                        foreach (var pair in queries)
                        {
                            DateTime time;


                            // A value that fails IsDateTIme gets a second chance through
                            // DateTime.TryParse. If that also fails, the pair is skipped, while a
                            // null value falls through and is then skipped by the next check.
                            if (pair.value != null && !pair.value.ToString().IsDateTIme())
                            {
                                if (!DateTime.TryParse(pair.value.ToString(), out time))
                                {
                                    continue;
                                }
                            }

                            if (pair.value != null)
                            {
                                if (indexedPatternIds.Contains(pair.patternId))
                                {
                                    // The indexed property receives Convert.ToDateTime of the
                                    // value. The non-indexed branch stores the value's text into
                                    // datetimeSET as a tag.
                                    record.GetType().GetProperty(sortDic[pair.patternId]).SetValue(record, Convert.ToDateTime(pair.value), null);
                                }
                                else
                                {
                                    var update = new StringBuilder();
                                    update.AppendFormat("<{0}:{1}/>", pair.patternId, pair.value);
                                    record.datetimeSET = Regex.Replace(record.datetimeSET, "(?<!<" + pair.patternId + ":[^>]*/>.*)(<" + "" + pair.patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);

                                }
                            }
                        }
                    }

                    if (entry.list.Any(x => x.ptyeId == (int)PageTypeType.user))//user
                    {
                        var queries = entry.list.Where(x => x.ptyeId == (int)PageTypeType.user).ToList();
                        foreach (var pair in queries)
                        {
                            // A user value must pass IsGuid. Indexed patterns then store a Guid,
                            // and all others store the value's text in userSET.
                            if (pair.value != null && pair.value.ToString().IsGuid())
                            {
                                if (indexedPatternIds.Contains(pair.patternId))
                                {
                                    record.GetType().GetProperty(sortDic[pair.patternId]).SetValue(record, new Guid(pair.value.ToString()), null);
                                }
                                else
                                {
                                    var update = new StringBuilder();
                                    update.AppendFormat("<{0}:{1}/>", pair.patternId, pair.value);
                                    record.userSET = Regex.Replace(record.userSET, "(?<!<" + pair.patternId + ":[^>]*/>.*)(<" + "" + pair.patternId + ":[^>]*/>|$)", update.ToString(), RegexOptions.IgnoreCase);

                                }
                            }
                        }
                    }
                    // Setting the state to Modified makes Entity Framework treat every mapped
                    // property as changed, so the whole row is written whether or not any pair
                    // applied.
                    ctx.Entry(record).State = System.Data.Entity.EntityState.Modified;
                    ctx.SaveChanges();
                    // extraSql is never assigned after its initialization, so this extra SQL never
                    // runs.
                    if (extraSql != string.Empty)
                    {
                        DataProvider.ExecuteSql(extraSql, dbString(), extraParameters.ToArray());
                    }
                }
            }



            // An empty string signals success. Skipped pairs and missing records produce no error
            // text.
            return "";
        }
    }
}
