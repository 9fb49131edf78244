/*
 * Converts uploaded rows of one category into rows for other categories, following the column
 * mappings stored under the "transformColumns" key. columnSync keeps only the mappings whose
 * columns appear in pats. For each distinct target category, it builds one new record per input
 * record that belongs to another category, copying each mapped value under the target column with
 * the source column's type id. Columns of type 16 are resolved through database queries against
 * the source and target category tables, so the new record carries the related identity. The other
 * methods resolve a reverse join, a column name, and a row's server identity together with its
 * tree parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using System.Data;


using MIDALOR.COM.SQLWrap;


namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
        //处理上传excel时常规列的映射
        #region
        public List<ListItemValuePair> columnSync(int? categoryId, List<ListItemValuePair> list2)
        {
            // Without a stored mapping set the method returns an empty list, as it also does when
            // the input list is null or empty.
            var columnSet = GetKey("transformColumns") as List<CooTransformColumnDTO>;
            // A null input is replaced by an empty list, so the later Count check needs no null
            // test.
            if (list2 == null) list2 = new List<ListItemValuePair>();
            List<ListItemValuePair> result;
            if (columnSet == null)
            {
                result = new List<ListItemValuePair>();
            }
            else
            {
                if (list2.Count == 0) result = new List<ListItemValuePair>();
                else
                {
                    // Keeps only mappings whose source or target column id matches some entry in
                    // pats.
                    columnSet = columnSet.Where(x => pats.Any(v => v.ID == x.source_column_id || v.ID == x.target_column_id) && pats.Any(v => v.ID == x.source_column_id || v.ID == x.target_column_id)).ToList();
                    // Records already in categoryId are not copied; with a null categoryId, only
                    // records whose categoryId is non-null pass.
                    var sourceRecords = list2.Where(x => x.categoryId != categoryId).ToList();
                    // One output record per source record is built for each target category, so 3
                    // source records and 2 target categories give 6 records.
                    var targetCategoryIds = columnSet.Select(x => x.target_category_id).Distinct().ToList();
                    var mappedRecords = new List<ListItemValuePair>();
                    foreach (var targetCategoryId in targetCategoryIds)
                    {
                        var categoryRecords = new List<ListItemValuePair>();
                        var categoryColumnSet = columnSet.Where(x => x.target_category_id == targetCategoryId).ToList();

                        // Pairs each mapping with the pats entry of its source column, so pTypeId
                        // below is the source column's type; mappings whose source column is not
                        // in pats drop out here.
                        var mapArray = categoryColumnSet.SelectMany(d => pats, (d, f) => new { d, f }).Where(a => a.d.source_column_id == a.f.ID)
                            .Select(a => new { a.d.source_column_id, a.f.pTypeId, a.d.target_column_id
                            , a.d.pk, a.d.target_category_id, a.d.source_category_id }).ToList();
                        iDebug(mapArray);

                        foreach (var source in sourceRecords)
                        {
                            // Changes the caller's record in place: an unsaved record (itemId 0)
                            // with no identity gets a new Guid on the first target-category pass,
                            // and later passes and the type 16 branch reuse it.
                            if (source.itemId == 0 && (source.server_identity == null || source.server_identity == Guid.Empty))
                                source.server_identity = Guid.NewGuid();
                            var record = new ListItemValuePair();
                            // record.itemId is only set in the type 16 branch; otherwise it keeps
                            // the value of a new ListItemValuePair.
                            record.categoryId = targetCategoryId.Value;
                            record.list = new List<ItemValuePair>();

                            foreach (var mapping in mapArray)
                            {
                                var sourceTypeId = mapping.pTypeId.Value;
                                iDebug(source);
                                var sourceValue = source.GETVAL(mapping.source_column_id.Value);
                                iDebug(sourceValue);
                                // Null values are skipped for every type except 16, whose value
                                // comes from the record's identity or the database rather than
                                // from this column.
                                if (sourceValue == null && sourceTypeId != 16)
                                {
                                    //继续判断下一个字段是否也为空
                                    continue;
                                }
                                else
                                {
                                    switch (sourceTypeId)
                                    {
                                        case 16:
                                            // A record with itemId 0 has no row to look up, so its
                                            // server_identity is written into the target column as
                                            // type 23.
                                            if (source.itemId == 0)
                                            {
                                                //vvv缓存数据的id是uuid如果映射成id的话，缓存表中数据格式就不统一，查询就有时会为空或者出现重复数据,所以这里直接使用uuid
                                                record.PUSH(mapping.target_column_id.Value, 23, source.server_identity);
                                            }
                                            else if (source.itemId != 0)
                                            {

                                                int targetId = 0;
                                                var uuid = Guid.Empty;

                                                // Finds a row in the target category table whose
                                                // c-column for the target column holds the
                                                // server_identity of the source row whose ID equals
                                                // the absolute itemId. The first result column is
                                                // the target ID and the second its server_identity.
                                                var existingTarget = DataProvider.GetDataTable($@"
								select top 1 aa.ID ,aa.server_identity from CyvaVel_{mapping.target_category_id}  aa
								left join CyvaVel_{mapping.source_category_id}  bb on aa.c{mapping.target_column_id} = bb.server_identity
								where bb.ID = {Math.Abs(source.itemId)}				
								", getConfig("db_conn"));
                                                if (existingTarget.Rows.Count > 0)
                                                {
                                                    targetId = Convert.ToInt32(existingTarget.Rows[0][0]);
                                                    uuid = new Guid(existingTarget.Rows[0][1].ToString());
                                                }

                                                // Carries over the sign of the source itemId, so
                                                // itemId -7 with a target ID of 42 gives -42; when
                                                // no row is found the result is 0.
                                                record.itemId = source.itemId > 0 ? targetId : -targetId;
                                                // With no matching target row a fresh identity is
                                                // made for the new record.
                                                record.server_identity = uuid == Guid.Empty ? Guid.NewGuid() : uuid;
                                                if (source.server_identity != null && source.server_identity != Guid.Empty)
                                                {
                                                    record.PUSH(mapping.target_column_id.Value, 23, source.server_identity);
                                                }
                                                else
                                                {
                                                    // When the incoming record has no identity, it is
                                                    // read from the source category table by the
                                                    // absolute itemId; if no row matches, nothing is
                                                    // pushed for this column.
                                                    var uuidData = DataProvider.GetDataTable($@"
										                select top 1 server_identity from CyvaVel_{mapping.source_category_id} where ID = {Math.Abs(source.itemId)}
										                ", getConfig("db_conn"));
                                                    if (uuidData.Rows.Count > 0)
                                                    {
                                                        record.PUSH(mapping.target_column_id.Value, 23, new Guid(uuidData.Rows[0][0].ToString()));
                                                    }
                                                }
                                            }
                                            break;
                                        case 1:
                                            // Each value is read again and unboxed to the nullable
                                            // type for its type id, so the stored object must be
                                            // exactly that type or null, or the cast throws; type
                                            // ids absent from this switch are not copied.
                                            record.PUSH(mapping.target_column_id.Value, sourceTypeId, (bool?)source.GETVAL(mapping.source_column_id.Value));
                                            break;
                                        case 2:
                                        case 3:
                                        case 11:
                                        case 13:
                                        case 26:
                                            record.PUSH(mapping.target_column_id.Value, sourceTypeId, (int?)source.GETVAL(mapping.source_column_id.Value));
                                            break;
                                        case 4:
                                            record.PUSH(mapping.target_column_id.Value, sourceTypeId, (decimal?)source.GETVAL(mapping.source_column_id.Value));
                                            break;
                                        case 5:
                                        case 7:
                                        case 10:
                                        case 17:
                                        case 19:
                                        case 20:
                                        case 22:
                                        case 24:
                                            record.PUSH(mapping.target_column_id.Value, sourceTypeId, (string)source.GETVAL(mapping.source_column_id.Value));
                                            break;
                                        case 6:
                                            record.PUSH(mapping.target_column_id.Value, sourceTypeId, (DateTime?)source.GETVAL(mapping.source_column_id.Value));
                                            break;
                                        case 12:
                                        case 18:
                                        case 23:
                                            record.PUSH(mapping.target_column_id.Value, sourceTypeId, (Guid?)source.GETVAL(mapping.source_column_id.Value));
                                            break;
                                    }
                                }
                            }
                            // A record is added even if no mapping wrote a value into it.
                            categoryRecords.Add(record);
                        }
                        mappedRecords.AddRange(categoryRecords);
                    }
                    result = mappedRecords;
                }
            }
            return result;
        }
        #endregion
        //查询外建父类ID
        protected int get3join2(int categoryId, int joinCategoryId)
        {
            // All joins from categoryId to joinCategoryId are tried in order.
            var forwardJoins = viewJoins.Where(x => x.categoryId == categoryId && x.joinCategoryId == joinCategoryId).ToList();
            var backCategoryId = 0;
            foreach (var forwardJoin in forwardJoins)
            {
                // Looks for a reverse join from joinCategoryId back to categoryId; its categoryId
                // equals joinCategoryId by this filter, so the method returns joinCategoryId
                // whenever such a pair exists.
                var joinItem = viewJoins.Where(x => x.categoryId == joinCategoryId && x.joinCategoryId == forwardJoin.categoryId).FirstOrDefault();
                if (joinItem != null)
                {
                    backCategoryId = joinItem.categoryId.Value;
                    break;
                }
            }
            // 0 means no forward join has a matching reverse join.
            return backCategoryId;
        }
        /// <summary>
        /// 返回是MVC的C+字段还是DAAS的c+字段
        /// </summary>
        /// <param name="columnId"></param>
        /// <returns></returns>
        protected string Mc(int? columnId)
        {
            // columnId must be in pats; if no entry matches, reading pat.pTypeId throws a
            // NullReferenceException.
            var pat = pats.Find(p => p.ID == columnId);
            if (pat.pTypeId == (int)PropertyType.Id)
            {
                return "ID";
            }
            // Any other property maps to its column name, so column 15 gives "c15".
            return "c" + columnId;
        }
        /// <summary>
        /// 查询出此父类的服务器标识与父类的父类的服务器标识
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="cateId"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        protected Guid? MappingIdAndParent(int indexId, int cateId, out Guid? parentId)
        {
            // Both outputs start as Guid.Empty and stay so when no row is found, so callers get
            // Guid.Empty rather than null.
            parentId = Guid.Empty;
            var identity = Guid.Empty;
            var conditions = new List<SearchCondition>();
            // The first Id-typed property in all of pats is used, not only those of cateId;
            // without one, the method returns Guid.Empty at once.
            var idPat = pats.FirstOrDefault(x => x.pTypeId == (int)PropertyType.Id);
            if (idPat == null) return Guid.Empty;
            // The row is looked up by its ID being equal to indexId within category cateId.
            conditions.Add(new SearchCondition(idPat.ID, indexId, (int)OperationType.等于, (int)PropertyType.Id, null, cateId));
            var row = GetRow(cateId.ToString(), cateId, conditions);
            var categoryPats = pats.Where(x => x.categoryId == cateId).ToList();
            if (row != null)
            {
                // Only a category with a Tree-typed property yields a parent; the first such
                // property's column holds the parent identity, with DBNull read as Guid.Empty.
                if (categoryPats.Any(x => x.pTypeId == (int)PropertyType.Tree))
                {
                    var parentPat = categoryPats.FirstOrDefault(x => x.pTypeId == (int)PropertyType.Tree);
                    parentId = row.dr["c" + parentPat.ID] == DBNull.Value ? Guid.Empty : new Guid(row.dr["c" + parentPat.ID].ToString());
                }
                // The row's own server_identity is returned, with DBNull read as Guid.Empty.
                identity = row.dr["server_identity"] == DBNull.Value ? Guid.Empty : new Guid(row.dr["server_identity"].ToString());
            }
            return identity;
        }
    }
}
