/*
 * Holds the per-query state and one-element tests that CacheStatusLookup uses to filter statuses,
 * users, attachments, patterns, view joins and data rows. Each nested class keeps the values its
 * test needs in public fields, and each method takes one element and returns a bool or a sequence,
 * so the fields must be set before any method runs. Several classes hold references to others and
 * read through them; for example PatternJoinFilter reads the current item from its JoinSelector,
 * so a chain of these objects shares one current item, pattern or category. Row cells are found by
 * a column name made of "c" followed by a pattern id or key.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace MIDALOR.COM.BIZHelper
{
    public partial class CacheStatusLookup
    {
        private sealed partial class CellStatusIdFilter
        {
            /// <summary>
            /// The lookup against statusIds uses List.Contains, which takes linear time per call.
            /// </summary>
            public bool MatchesStatusId(CooStatusDTO x)
            {
                return statusIds.Contains(x.ID);
            }
        }

        /// <summary>
        /// Each test accepts a (key, value) pair only when the value equals a fixed code and
        /// columns holds a name of "c" plus the key. For pair (7, 12), MatchesValue12 is true
        /// exactly when columns contains "c7". The value is checked first, so columns is searched
        /// only for pairs whose value already matches.
        /// </summary>
        private sealed class ColumnValueFilter
        {
            /// <summary>
            /// Names are compared by List.Contains with ordinal, case-sensitive string equality, so
            /// "C7" does not match key 7. Each test scans the list linearly.
            /// </summary>
            public List<string> columns;

            public bool MatchesValue2Or13(KeyValuePair<int, int> x)
            {
                // Accepts either of two codes: pair (3, 13) passes when "c3" is present, and pair
                // (3, 14) never passes.
                return (x.Value == 2 || x.Value == 13) && columns.Contains("c" + x.Key);
            }

            public bool MatchesValue12(KeyValuePair<int, int> x)
            {
                return x.Value == 12 && columns.Contains("c" + x.Key);
            }

            public bool MatchesValue19(KeyValuePair<int, int> x)
            {
                return x.Value == 19 && columns.Contains("c" + x.Key);
            }

            public bool MatchesValue20(KeyValuePair<int, int> x)
            {
                return x.Value == 20 && columns.Contains("c" + x.Key);
            }

            public bool MatchesValue10(KeyValuePair<int, int> x)
            {
                return x.Value == 10 && columns.Contains("c" + x.Key);
            }

            public bool MatchesValue11(KeyValuePair<int, int> x)
            {
                return x.Value == 11 && columns.Contains("c" + x.Key);
            }
        }

        private sealed class ColumnInfo
        {
            public string KeyText;
            public CacheStatusLookup.ColumnValueFilter ColumnFilter;

            /// <summary>
            /// Compares the key's decimal text with KeyText, so key 5 matches "5" but not "05" or "
            /// 5". A null KeyText matches no pair.
            /// </summary>
            public bool MatchesKeyText(KeyValuePair<int, int> x)
            {
                return x.Key.ToString() == KeyText;
            }
        }

        private sealed class RowContext
        {
            public DataRow Row;
        }

        private sealed class AttachmentIdFilter
        {
            public CacheStatusLookup.RowContext RowSource;
            public CacheStatusLookup.ColumnValueFilter ColumnSource;
            public List<Guid> attids;

            /// <summary>
            /// Reading att_identity.Value requires every tested attachment to carry an identity; a
            /// null identity throws InvalidOperationException.
            /// </summary>
            public bool MatchesAttachmentId(AttachmentDTO x)
            {
                return attids.Contains(x.att_identity.Value);
            }
        }

        private sealed class AttachmentLookup
        {
            public CacheStatusLookup.RowContext RowSource;
            public CacheStatusLookup.ColumnValueFilter ColumnSource;
            public KeyValuePair<int, int> ColumnPair;

            /// <summary>
            /// Compares an attachment's identity with the Guid stored in the current row's cell,
            /// where the column is named "c" plus ColumnPair.Key.
            /// </summary>
            public bool MatchesAttachmentRow(AttachmentDTO x)
            {
                Guid? att_identity = x.att_identity;
                // The cell is read and parsed on every call, before att_identity is checked. A
                // cell whose text is not a Guid makes the constructor throw FormatException, even
                // for an attachment that has no identity.
                Guid cellId = new Guid(RowSource.Row["c" + ColumnPair.Key].ToString());
                return att_identity.HasValue && att_identity.GetValueOrDefault() == cellId;
            }
        }

        private sealed class UserLookup
        {
            public CacheStatusLookup.RowContext RowSource;
            public CacheStatusLookup.ColumnValueFilter ColumnSource;
            public KeyValuePair<int, int> ColumnPair;

            /// <summary>
            /// Same test as AttachmentLookup but for users: the row cell for ColumnPair.Key is
            /// parsed as a Guid and compared with UserId, and a user with no UserId never matches.
            /// </summary>
            public bool MatchesUserRow(cUser x)
            {
                Guid? userId = x.UserId;
                Guid cellId = new Guid(RowSource.Row["c" + ColumnPair.Key].ToString());
                return userId.HasValue && userId.GetValueOrDefault() == cellId;
            }
        }

        private sealed class UserIdListFilter
        {
            public CacheStatusLookup.RowContext RowSource;
            public CacheStatusLookup.ColumnValueFilter ColumnSource;
            public List<Guid> userIds;

            /// <summary>
            /// The HasValue check guards the Value read, so users without an id are rejected
            /// instead of throwing.
            /// </summary>
            public bool MatchesUserIdInList(cUser x)
            {
                Guid? userId = x.UserId;
                return userId.HasValue && userIds.Contains(x.UserId.Value);
            }
        }

        private sealed class StatusLookup
        {
            public CacheStatusLookup.RowContext RowSource;
            public CacheStatusLookup.ColumnValueFilter ColumnSource;
            public KeyValuePair<int, int> ColumnPair;

            public bool MatchesStatusRow(CooStatusDTO x)
            {
                int id = x.ID;
                // Convert.ToInt32 accepts any convertible cell value, such as a boxed long or a
                // numeric string. A DBNull cell throws InvalidCastException.
                return id == Convert.ToInt32(RowSource.Row["c" + ColumnPair.Key]);
            }
        }

        private sealed class StatusIdListFilter
        {
            public CacheStatusLookup.RowContext RowSource;
            public CacheStatusLookup.ColumnValueFilter ColumnSource;
            public List<int> statusIds;

            public bool MatchesStatusIdInList(CooStatusDTO x)
            {
                return statusIds.Contains(x.ID);
            }
        }

        /// <summary>
        /// Holds the category being searched together with lists derived for it. Its tests split
        /// patterns into those of this category and those of other categories, and they sort view
        /// joins by how they touch this category.
        /// </summary>
        private sealed class CategorySearchContext
        {
            public List<CooItemPatternDTO> patterns;
            public int categoryId;
            public List<CooItemPatternDTO> searchElements;
            public List<int> searchRelatedCategories;
            public List<string> calList;

            /// <summary>
            /// True for patterns in the current category whose pTypeId is 18.
            /// IsCategoryType18Pattern and IsCategoryPatternOfType18 apply the same test.
            /// </summary>
            public bool IsCategoryType18(CooItemPatternDTO x)
            {
                return x.categoryId == this.categoryId && x.pTypeId == 18;
            }

            public bool IsCategoryType18Pattern(CooItemPatternDTO x)
            {
                return x.categoryId == this.categoryId && x.pTypeId == 18;
            }

            /// <summary>
            /// Returns the same searchElements list for every condition. Used as a flattening
            /// selector, it yields the whole list once per condition, so three conditions and two
            /// elements give six items.
            /// </summary>
            public IEnumerable<CooItemPatternDTO> SearchElementsFor(SearchCondition c)
            {
                return searchElements;
            }

            public IEnumerable<CooItemPatternDTO> SearchElementsForCondition(SearchCondition c)
            {
                return searchElements;
            }

            public IEnumerable<CooItemPatternDTO> SearchElementsForQuery(SearchCondition c)
            {
                return searchElements;
            }

            /// <summary>
            /// Keeps patterns that belong to any category other than the searched one.
            /// </summary>
            public bool IsOtherCategory(CooItemPatternDTO x)
            {
                return x.categoryId != this.categoryId;
            }

            /// <summary>
            /// Every condition maps to the whole patterns list, because the argument is not used.
            /// </summary>
            public IEnumerable<CooItemPatternDTO> PatternsForCondition(SearchCondition c)
            {
                return patterns;
            }

            /// <summary>
            /// Like PatternsForCondition, this pairs each condition with every pattern.
            /// MatchesPatternCategory can then narrow that cross product.
            /// </summary>
            public IEnumerable<CooItemPatternDTO> PatternsForQuery(SearchCondition c)
            {
                return patterns;
            }

            /// <summary>
            /// Keeps a pair only when the condition points to that pattern by id and the pattern
            /// lies outside the searched category. For example, a condition with patternId 42
            /// paired with pattern 42 of category 9 passes when categoryId is 5 and fails when it
            /// is 9.
            /// </summary>
            public bool MatchesPatternCategory(ConditionPatternPair<SearchCondition, CooItemPatternDTO> a)
            {
                return a.c.patternId == a.d.ID
                    && a.d.categoryId !=
                     this.categoryId;
            }

            /// <summary>
            /// True when the searched category appears on either side of the join, as owner or as
            /// join target.
            /// </summary>
            public bool IsJoinCategoryCompatible(CooViewJoinDTO x)
            {
                if (x.categoryId == this.categoryId)
                {
                    return true;
                }
                return x.joinCategoryId == this.categoryId;
            }

            /// <summary>
            /// Accepts only joins into the searched category whose nRelation is 3 or 4 and whose
            /// owner category is in searchRelatedCategories. A null nRelation compares unequal to
            /// both codes, so the join is rejected.
            /// </summary>
            public bool IsRelatedCategoryJoin(CooViewJoinDTO x)
            {
                if (x.joinCategoryId == this.categoryId)
                {
                    int? nRelation = x.nRelation;

                    if (nRelation == 3 || nRelation == 4)
                        return this.searchRelatedCategories.Contains(x.categoryId.Value);
                }
                return false;
            }

            public bool IsCategoryPatternOfType18(CooItemPatternDTO x)
            {
                return x.categoryId == this.categoryId && x.pTypeId == 18;
            }
        }

        /// <summary>
        /// CategoryGroup pairs a category id with its patterns. Both tests keep patterns whose
        /// category differs from that key.
        /// </summary>
        private sealed class CategoryGroupFilter
        {
            public CacheStatusLookup.CategorySearchContext CategoryFilter;
            public KeyValuePair<int, List<CooItemPatternDTO>> CategoryGroup;

            public bool IsNotInCategoryGroup(CooItemPatternDTO x)
            {
                return x.categoryId != CategoryGroup.Key;
            }

            public bool IsNotInCategoryGroupKey(CooItemPatternDTO x)
            {
                return x.categoryId != CategoryGroup.Key;
            }
        }

        private sealed class JoinCategoryPairMatcher
        {
            public CacheStatusLookup.CategoryGroupFilter GroupFilter;
            public CacheStatusLookup.CategorySearchContext CategoryContext;
            public CooItemPatternDTO PatternItem;

            /// <summary>
            /// Matches a join that links the group's category and the pattern's category in either
            /// direction. With group key 4 and pattern category 7, joins 4→7 and 7→4 pass and 4→8
            /// fails. When both ids are equal, a self-join passes the first test.
            /// </summary>
            public bool MatchesJoinCategoryPair(CooViewJoinDTO x)
            {
                if (x.categoryId == GroupFilter.CategoryGroup.Key && x.joinCategoryId == PatternItem.categoryId)
                {
                    return true;
                }

                if (x.categoryId == PatternItem.categoryId)
                {
                    return x.joinCategoryId == GroupFilter.CategoryGroup.Key;
                }
                return false;
            }
        }

        private sealed class JoinCategoryIdFilter
        {
            public CacheStatusLookup.CategorySearchContext CategoryContext;
            public int JoinCategoryId;

            /// <summary>
            /// The same two-way test as JoinCategoryPairMatcher, here between the context's
            /// category and JoinCategoryId. The early false is returned when the owner is not
            /// JoinCategoryId, so the reverse direction cannot hold.
            /// </summary>
            public bool MatchesJoinCategoryAndOwner(CooViewJoinDTO x)
            {
                if (x.categoryId == this.CategoryContext.categoryId && x.joinCategoryId == this.JoinCategoryId)
                {
                    return true;
                }
                if (x.categoryId != this.JoinCategoryId)
                {
                    return false;
                }
                return x.joinCategoryId == this.CategoryContext.categoryId;
            }

            /// <summary>
            /// True when JoinCategoryId appears on either side of the join, whatever the other side
            /// is.
            /// </summary>
            public bool IsJoinCategoryMatch(CooViewJoinDTO x)
            {
                if (x.categoryId != this.JoinCategoryId)
                {
                    return x.joinCategoryId == this.JoinCategoryId;
                }
                return true;
            }
        }

        private sealed class PatternIdFilter
        {
            public CacheStatusLookup.CategorySearchContext CategoryContext;
            public SearchCondition SearchCondition;

            /// <summary>
            /// SearchCondition is read on each call, so it must be assigned before the filter is
            /// used.
            /// </summary>
            public bool MatchesPatternId(CooItemPatternDTO x)
            {
                return x.ID ==
                    SearchCondition.patternId;
            }
        }

        private sealed class CalListReplacer
        {
            public CacheStatusLookup.CategorySearchContext CategoryContext;
            public int Index;

            /// <summary>
            /// Hands out calList items in order, one per regex match, in the shape of a
            /// MatchEvaluator for Regex.Replace; the Match argument itself is not read. Index is
            /// the position of the next item. With calList ["a", "b"] and three matches, the
            /// replacements are "a", "b", then the empty string, and Index ends at 3.
            /// </summary>
            public string NextCalculationItem(Match match)
            {
                if (Index < CategoryContext.calList.Count)
                {
                    return CategoryContext.calList[Index++];
                }
                // Index advances even past the end, so every later match also gets the empty
                // string while Index keeps counting matches.
                this.Index++;
                return string.Empty;
            }
        }

        private sealed class DataTableCategoryFilter
        {
            public CacheStatusLookup.CategorySearchContext CategoryIdFilter;
            public int CategoryId;

            /// <summary>
            /// Keeps data-table entries whose categoryId equals CategoryId.
            /// </summary>
            public bool MatchesCategoryId(CooDataTableList x)
            {
                return x.categoryId ==
                    CategoryId;
            }
        }

        private sealed class DataRowJoinMatcher
        {
            public CacheStatusLookup.DataTableCategoryFilter CategoryIdFilter;
            public CacheStatusLookup.CategorySearchContext CategoryContext;
            public CooDataTableList DataTableItem;

            public bool MatchesJoinId(DataRow x)
            {
                // Field<Guid?> yields null for a DBNull joinId. It throws if the column is missing
                // or its values are not Guids.
                Guid? joinId = x.Field<Guid?>("joinId");
                Guid? server_identity = DataTableItem.server_identity;
                // Two nulls count as equal here, so a row with no joinId matches an item with no
                // server_identity.
                return joinId.HasValue == server_identity.HasValue && (!joinId.HasValue || joinId.GetValueOrDefault() == server_identity.GetValueOrDefault());
            }
        }

        private sealed class AttachmentMapSource
        {
            public List<AttachmentMapDTO> listAttMaps;

            /// <summary>
            /// Pairs each attachment with every map in listAttMaps; AttachmentJoinFilter can then
            /// narrow those pairs.
            /// </summary>
            public IEnumerable<AttachmentMapDTO> AttachmentMapsFor(AttachmentDTO h)
            {
                return listAttMaps;
            }
        }

        /// <summary>
        /// Shared by reference among several matchers, so all of them read the same current
        /// pattern. Reassigning Pattern changes what each of them compares against.
        /// </summary>
        private sealed class PatternHolder
        {
            public CooItemPatternDTO Pattern;
        }

        private sealed class CurrentItemAttachmentMatcher
        {
            public CacheStatusLookup.PatternHolder PatternHolder;
            public CacheStatusLookup.AttachmentMapSource AttachmentMapSource;
            public CooDataTableList currentCi;

            public bool MatchesAttachmentForItem(AttachmentDTO x)
            {
                Guid? att_identity = x.att_identity;
                // As in AttachmentLookup, the cell is parsed before the identity check. A cell
                // that is not Guid text throws FormatException for every attachment.
                Guid cellId = new Guid(currentCi.row["c" + PatternHolder.Pattern.ID].ToString());
                return att_identity.HasValue && att_identity.GetValueOrDefault() == cellId;
            }

            public bool MatchesStatusForItem(CooStatusDTO x)
            {
                int id = x.ID;
                // Field<int?> gives null for a DBNull cell instead of throwing.
                int? cellValue = this.currentCi.row.Field<int?>("c" + this.PatternHolder.Pattern.ID);
                // The HasValue term keeps a null cell from matching status id 0, which
                // GetValueOrDefault alone would produce.
                return id == cellValue.GetValueOrDefault() && cellValue.HasValue;
            }
        }

        private sealed class UserGuidMatcher
        {
            public CacheStatusLookup.CurrentItemAttachmentMatcher CurrentItemSource;
            public CacheStatusLookup.PatternHolder PatternHolder;
            public CacheStatusLookup.AttachmentMapSource AttachmentMapSource;
            public Guid? UserGuid;

            public bool MatchesUserGuid(cUser x)
            {
                Guid? userId = x.UserId;
                // Two null ids count as equal, so when UserGuid is null this matches users that
                // have no UserId.
                return userId.HasValue == UserGuid.HasValue && (!userId.HasValue || userId.GetValueOrDefault() == UserGuid.GetValueOrDefault());
            }
        }

        private sealed class AttachmentJoinFilter
        {
            public CacheStatusLookup.UserGuidMatcher UserGuidFilter;
            public CacheStatusLookup.CurrentItemAttachmentMatcher CurrentItemSource;
            public CacheStatusLookup.PatternHolder PatternHolder;
            public CacheStatusLookup.AttachmentMapSource AttachmentMapSource;
            public List<Guid> attids;

            /// <summary>
            /// Accepts an attachment–map pair only if all of these hold: both share one
            /// att_identity, with null matching null; the map's category is currentCi's; the map's
            /// server_identity equals currentCi's, again with null matching null; and the
            /// attachment's identity is in attids.
            /// </summary>
            public bool MatchesAttachmentJoin(AttachmentJoin<AttachmentDTO, AttachmentMapDTO> a)
            {
                Guid? att_identity = a.h.att_identity;
                Guid? att_identity2 = a.f.att_identity;
                if (att_identity.HasValue == att_identity2.HasValue && (!att_identity.HasValue || att_identity.GetValueOrDefault() == att_identity2.GetValueOrDefault()))
                {
                    int? categoryId = a.f.categoryId;
                    CooDataTableList currentCi = CurrentItemSource.currentCi;

                    // The lifted int? comparison is false when the map has no category, so such
                    // maps never match.
                    if (categoryId == currentCi.categoryId)
                    {
                        Guid? serverIdentity = a.f.server_identity;
                        Guid? server_identity = currentCi.server_identity;
                        return serverIdentity.HasValue == server_identity.HasValue && (!serverIdentity.HasValue || serverIdentity.GetValueOrDefault() == server_identity.GetValueOrDefault()) &&
                            att_identity.HasValue && attids.Contains(att_identity.Value);
                    }
                }
                return false;
            }
        }

        private sealed class StatusIdSetFilter
        {
            public CacheStatusLookup.UserGuidMatcher UserGuidFilter;
            public CacheStatusLookup.CurrentItemAttachmentMatcher CurrentItemSource;
            public CacheStatusLookup.PatternHolder PatternHolder;
            public CacheStatusLookup.AttachmentMapSource AttachmentMapSource;
            public List<int> statusIds;

            public bool MatchesStatusIdInSet(CooStatusDTO x)
            {
                // Keeps statuses whose ID is in statusIds.
                return statusIds.Contains(x.ID);
            }
        }

        private sealed class UserIdSetFilter
        {
            public CacheStatusLookup.UserGuidMatcher UserGuidFilter;
            public CacheStatusLookup.CurrentItemAttachmentMatcher CurrentItemSource;
            public CacheStatusLookup.PatternHolder PatternHolder;
            public CacheStatusLookup.AttachmentMapSource AttachmentMapSource;
            public List<Guid> userIds;

            /// <summary>
            /// Rejects users without an id before Value is read, then keeps those listed in
            /// userIds.
            /// </summary>
            public bool MatchesUserIdInSet(cUser x)
            {
                Guid? userId = x.UserId;
                return userId.HasValue && userIds.Contains(x.UserId.Value);
            }
        }

        /// <summary>
        /// Holds the returned items, the other items and the attachment maps. Its selectors ignore
        /// their argument and return a whole list, which pairs each element with every entry.
        /// </summary>
        private sealed class CooItemListSource
        {
            public List<CooDataTableList> listCooItemRet;
            public List<CooDataTableList> listCooItemOther;
            public List<AttachmentMapDTO> listAttMaps;

            public IEnumerable<AttachmentMapDTO> AttachmentMapsFor(AttachmentDTO h)
            {
                return listAttMaps;
            }

            /// <summary>
            /// Pairs each item with every entry of listCooItemOther. MatchesDataItemCategory can
            /// then keep the pairs whose second item points back through joinId.
            /// </summary>
            public IEnumerable<CooDataTableList> OtherItemsFor(CooDataTableList c)
            {
                return listCooItemOther;
            }
        }

        private sealed class JoinCategorySelector
        {
            public CacheStatusLookup.CooItemListSource ItemSource;
            public CooDataTableList CurrentItem;

            public bool MatchesJoinCategory(CooViewJoinDTO x)
            {
                // Keeps joins whose target category is the current item's category.
                return x.joinCategoryId == this.CurrentItem.categoryId;
            }
        }

        private sealed class PatternJoinFilter
        {
            public CacheStatusLookup.JoinCategorySelector JoinSelector;
            public CacheStatusLookup.CooItemListSource ItemSource;
            public CooItemPatternDTO Pattern;

            public bool MatchesPatternId(CooItemPatternDTO x)
            {
                // Keeps patterns whose ID equals the held pattern's ID.
                return x.ID == Pattern.ID;
            }

            /// <summary>
            /// Two-way test between the current item's category and the pattern's category, built
            /// like JoinCategoryPairMatcher but reading the current item through JoinSelector.
            /// </summary>
            public bool IsPatternJoinMatch(CooViewJoinDTO x)
            {
                int currentCategoryId = this.JoinSelector.CurrentItem.categoryId;
                if (x.categoryId == currentCategoryId && x.joinCategoryId == Pattern.categoryId)
                {
                    return true;
                }
                if (x.categoryId == Pattern.categoryId)
                {
                    return x.joinCategoryId == this.JoinSelector.CurrentItem.categoryId;
                }
                return false;
            }

            /// <summary>
            /// One-way version: only joins owned by the current item's category that point to the
            /// pattern's category.
            /// </summary>
            public bool MatchesPatternJoinCategory(CooViewJoinDTO x)
            {
                if (x.categoryId == this.JoinSelector.CurrentItem.categoryId)
                {
                    return x.joinCategoryId == this.Pattern.categoryId;
                }
                return false;
            }

            /// <summary>
            /// Compares against the category of the first returned item only. listCooItemRet[0] is
            /// read just for joins into the pattern's category, and there an empty list throws
            /// ArgumentOutOfRangeException. MatchesReturnedCategoryAlt applies the same test.
            /// </summary>
            public bool MatchesReturnedCategory(CooViewJoinDTO x)
            {
                if (x.joinCategoryId == this.Pattern.categoryId)
                {
                    return x.categoryId == this.ItemSource.listCooItemRet[0].categoryId;
                }
                return false;
            }

            public bool MatchesReturnedCategoryAlt(CooViewJoinDTO x)
            {
                if (x.joinCategoryId == this.Pattern.categoryId)
                {
                    return x.categoryId == this.ItemSource.listCooItemRet[0].categoryId;
                }
                return false;
            }

            /// <summary>
            /// Keeps items whose joinId equals the current item's server_identity, with two nulls
            /// counting as equal, and whose category is the pattern's category.
            /// MatchesItemCategoryAlt applies the same test.
            /// </summary>
            public bool MatchesItemCategory(CooDataTableList x)
            {
                Guid? joinId = x.joinId;
                Guid? server_identity = this.JoinSelector.CurrentItem.server_identity;
                if (joinId.HasValue != server_identity.HasValue || joinId.HasValue && joinId.GetValueOrDefault() != server_identity.GetValueOrDefault())
                {
                    return false;
                }
                return x.categoryId == Pattern.categoryId;
            }

            public bool MatchesItemCategoryAlt(CooDataTableList x)
            {
                Guid? joinId = x.joinId;
                Guid? server_identity = this.JoinSelector.CurrentItem.server_identity;
                if (joinId.HasValue != server_identity.HasValue || joinId.HasValue && joinId.GetValueOrDefault() != server_identity.GetValueOrDefault())
                {
                    return false;
                }
                return x.categoryId == Pattern.categoryId;
            }

            public bool MatchesJoinCategoryOfPattern(CooViewJoinDTO x)
            {
                return x.joinCategoryId == Pattern.categoryId;
            }

            /// <summary>
            /// Works on an item pair: the second item must point back to the first through joinId,
            /// with null matching null, and must lie in the pattern's category.
            /// </summary>
            public bool MatchesDataItemCategory(ConditionPatternPair<CooDataTableList, CooDataTableList> a)
            {
                Guid? server_identity = a.c.server_identity;
                Guid? joinId = a.d.joinId;
                if (server_identity.HasValue != joinId.HasValue || server_identity.HasValue && server_identity.GetValueOrDefault() != joinId.GetValueOrDefault())
                {
                    return false;
                }
                return a.d.categoryId == Pattern.categoryId;
            }
        }

        private sealed class CurrentItemAttachmentFilter
        {
            public CacheStatusLookup.PatternJoinFilter PatternFilter;
            public CacheStatusLookup.JoinCategorySelector JoinSelector;
            public CacheStatusLookup.CooItemListSource ItemSource;
            public CooDataTableList currentCi;

            public bool MatchesAttachmentForCurrent(AttachmentDTO x)
            {
                Guid? att_identity = x.att_identity;
                // The pattern comes from PatternFilter, and the cell is parsed before the identity
                // check, so a non-Guid cell throws FormatException.
                var cellId = new Guid(currentCi.row["c" + this.PatternFilter.Pattern.ID].ToString());
                return att_identity.HasValue && att_identity.GetValueOrDefault() == cellId;
            }
        }

        private sealed class BaseIdCategoryMatcher
        {
            public CacheStatusLookup.CurrentItemAttachmentFilter CurrentFilter;
            public CacheStatusLookup.PatternJoinFilter PatternFilter;
            public CacheStatusLookup.JoinCategorySelector JoinSelector;
            public CacheStatusLookup.CooItemListSource ItemSource;
            public CooViewJoinDTO ViewJoin;

            /// <summary>
            /// Reads the current item's cell named "c" plus the view join's baseId, and a DBNull
            /// cell matches nothing. Otherwise the cell text and x.ID's text are compared after
            /// lowering both, so case differences in stored text are ignored. Only after that match
            /// must x lie in the pattern's category.
            /// </summary>
            public bool MatchesBaseIdCategory(CooDataTableList x)
            {
                if (JoinSelector.CurrentItem.row["c" + this.ViewJoin.baseId] != DBNull.Value)
                {
                    string cellText = JoinSelector.CurrentItem.row["c" + this.ViewJoin.baseId].ToString().ToLower();
                    string idText = x.ID.ToString().ToLower();
                    if (cellText == idText)
                    {
                        return x.categoryId == PatternFilter.Pattern.categoryId;
                    }
                }
                return false;
            }
        }

        private sealed class UserGuidEqualityFilter
        {
            public CacheStatusLookup.CurrentItemAttachmentFilter CurrentFilter;
            public CacheStatusLookup.PatternJoinFilter PatternFilter;
            public CacheStatusLookup.JoinCategorySelector JoinSelector;
            public CacheStatusLookup.CooItemListSource ItemSource;
            public Guid? UserGuid;

            public bool MatchesUserGuidEquality(cUser x)
            {
                Guid? userId = x.UserId;
                // As in UserGuidMatcher, two null ids count as equal, so a null UserGuid selects
                // users without a UserId.
                return userId.HasValue == UserGuid.HasValue && (!userId.HasValue || userId.GetValueOrDefault() == UserGuid.GetValueOrDefault());
            }
        }

        private sealed class AttachmentCategoryFilter
        {
            public CacheStatusLookup.UserGuidEqualityFilter UserGuidFilter;
            public CacheStatusLookup.CurrentItemAttachmentFilter CurrentFilter;
            public CacheStatusLookup.PatternJoinFilter PatternFilter;
            public CacheStatusLookup.JoinCategorySelector JoinSelector;
            public CacheStatusLookup.CooItemListSource ItemSource;
            public List<Guid> attids;

            /// <summary>
            /// Same pair test as AttachmentJoinFilter, with the current item read through
            /// CurrentFilter and membership checked in attids.
            /// </summary>
            public bool MatchesAttachmentCategory(AttachmentJoin<AttachmentDTO, AttachmentMapDTO> a)
            {
                Guid? att_identity = a.h.att_identity;
                Guid? att_identity2 = a.f.att_identity;
                if (att_identity.HasValue == att_identity2.HasValue && (!att_identity.HasValue || att_identity.GetValueOrDefault() == att_identity2.GetValueOrDefault()))
                {
                    int? categoryId = a.f.categoryId;
                    if (categoryId == CurrentFilter.currentCi.categoryId)
                    {
                        Guid? serverIdentity = a.f.server_identity;
                        Guid? server_identity = CurrentFilter.currentCi.server_identity;
                        return serverIdentity.HasValue == server_identity.HasValue && (!serverIdentity.HasValue || serverIdentity.GetValueOrDefault() == server_identity.GetValueOrDefault()) &&
                        attids.Contains(a.h.att_identity.Value);
                    }
                }
                return false;
            }
        }

        private sealed class UserIdListMatcher
        {
            public CacheStatusLookup.UserGuidEqualityFilter UserGuidFilter;
            public CacheStatusLookup.CurrentItemAttachmentFilter CurrentFilter;
            public CacheStatusLookup.PatternJoinFilter PatternFilter;
            public CacheStatusLookup.JoinCategorySelector JoinSelector;
            public CacheStatusLookup.CooItemListSource ItemSource;
            public List<Guid> userIds;

            public bool MatchesUserIdInList(cUser x)
            {
                Guid? userId = x.UserId;
                // Users without an id are rejected before Value is read; the rest must be listed
                // in userIds.
                return userId.HasValue && userIds.Contains(x.UserId.Value);
            }
        }

        private sealed class ViewJoinSource
        {
            public CacheStatusLookup.UserGuidEqualityFilter UserGuidFilter;
            public CacheStatusLookup.CurrentItemAttachmentFilter CurrentFilter;
            public CacheStatusLookup.PatternJoinFilter PatternFilter;
            public CacheStatusLookup.JoinCategorySelector JoinSelector;
            public CacheStatusLookup.CooItemListSource ItemSource;
            public List<CooViewJoinDTO> ViewJoins;
            public List<int?> JoinCategoryIds;

            /// <summary>
            /// Pairs each view join with every entry of ViewJoins, giving a cross product of joins.
            /// </summary>
            public IEnumerable<CooViewJoinDTO> ViewJoinsFor(CooViewJoinDTO j1)
            {
                return ViewJoins;
            }

            /// <summary>
            /// Keeps items joined to the current item, where joinId equals its server_identity and
            /// null matches null. The item's category must also equal the first entry of
            /// JoinCategoryIds.
            /// </summary>
            public bool MatchesJoinCategoryId(CooDataTableList x)
            {
                Guid? joinId = x.joinId;
                Guid? server_identity = JoinSelector.CurrentItem.server_identity;
                if (joinId.HasValue != server_identity.HasValue ||
                    (joinId.HasValue && joinId.GetValueOrDefault() != server_identity.GetValueOrDefault()))
                {
                    return false;
                }
                int categoryId = x.categoryId;
                // The index is reached only after the join check passes. An empty JoinCategoryIds
                // list then throws ArgumentOutOfRangeException, and a null first entry matches
                // nothing because of the final null check.
                int? firstJoinCategoryId = JoinCategoryIds[0];
                return (categoryId == (firstJoinCategoryId.GetValueOrDefault())) && (firstJoinCategoryId != null);
            }
        }
    }
}
