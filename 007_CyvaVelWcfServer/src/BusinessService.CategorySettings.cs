/*
 * Serves the category-settings operations of IBusinessService by handing nearly every call to the
 * shared helpers ListOf, Bulk, Dto and Own. List operations pass an entity set and the caller's
 * linqExpression to ListOf. Bulk operations give Bulk the insert, update and delete lists with a
 * key selector and a tag string. Single-record methods wrap their argument in a one-element list
 * for Bulk and, for updates, read the row back through Find, Own and Dto. Where a view type
 * differs from the entity, a mapping lambda copies the fields and turns authStr into a role or
 * user pattern id. Methods that change entities directly call db.SaveChanges and then Touch with
 * the same tag their Bulk calls use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.Core;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfServer.ServerCore;
using Newtonsoft.Json.Linq;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// Categories, departments, families, patterns, permissions, statuses, views, pages, workflows,
    /// tags and templates of the caller's company.
    /// </summary>
    public partial class BusinessService
    {
        #region 分类服务
        public CooCategoryDTO CreateCategory(string categoryName)
        {
            // Bulk returns the entities it inserted, so index 0 is the one new category; it is
            // always created with status true, and the caller supplies only the name.
            var category = Bulk(db.CooCategories, new List<CooCategoryDTO> { new CooCategoryDTO { categoryName = categoryName, status = true } }, null, null, x => x.ID, "category")[0];
            return Dto<CooCategoryDTO>(category);
        }

        public List<CooCategoryAuthDTO> listCategoryAuth(string linqExpression)
        {
            return ListOf<CooCategoryAuth, CooCategoryAuthDTO>(db.CooCategoryAuths, linqExpression);
        }

        public void BulkAdapterCategoryAuth(List<CooCategoryAuthDTO> insertList, List<CooCategoryAuthDTO> updateList, List<int> delIds)
        {
            // Category permissions pass the same "category" tag to Bulk as categories themselves.
            Bulk(db.CooCategoryAuths, insertList, updateList, delIds, x => x.ID, "category");
        }

        public List<CooCategoryDTO> listCategory(string linqExpression)
        {
            return ListOf<CooCategory, CooCategoryDTO>(db.CooCategories, linqExpression);
        }

        public CooCategoryDTO updateCategory(CooCategoryDTO cc)
        {
            // The update goes through Bulk as a one-element list, and the row is then fetched by
            // ID so the reply shows the stored values rather than the caller's copy; if cc.ID
            // names no row, Find hands null to Own.
            Bulk(db.CooCategories, null, new List<CooCategoryDTO> { cc }, null, x => x.ID, "category");
            return Dto<CooCategoryDTO>(Own(db.CooCategories.Find(cc.ID)));
        }

        public void BulkAdapterCategory(List<CooCategoryDTO> insertList, List<CooCategoryDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooCategories, insertList, updateList, delIds, x => x.ID, "category");
        }

        public bool delCategory(int categoryId)
        {
            // The check runs before the delete because the row is gone afterwards; the result says
            // whether Own accepted a row with that id, not whether Bulk removed anything.
            bool had = Own(db.CooCategories.Find(categoryId)) != null;
            // Explicit type arguments are needed here because both DTO lists are null, and the
            // compiler cannot infer the DTO type from null.
            Bulk<CooCategory, CooCategoryDTO>(db.CooCategories, null, null, new[] { categoryId }, x => x.ID, "category");
            return had;
        }
        #endregion

        #region 部门服务
        public List<DepartmentDTO> listDepartment(string linqExpression)
        {
            return ListOf<Department, DepartmentDTO>(db.Departments, linqExpression);
        }

        public void BulkAdapterDepartment(List<DepartmentDTO> insertList, List<DepartmentDTO> updateList, List<int> delIds)
        {
            // Departments, like families below, pass the "Users" tag rather than one of their own.
            Bulk(db.Departments, insertList, updateList, delIds, x => x.ID, "Users");
        }
        #endregion

        #region 模板
        public void BulkAdapterFamily(List<CooFamilyDTO> insertList, List<CooFamilyDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooFamilies, insertList, updateList, delIds, x => x.ID, "Users");
        }

        public List<CooFamilyDTO> listFamily(string linqExpression)
        {
            return ListOf<CooFamily, CooFamilyDTO>(db.CooFamilies, linqExpression);
        }
        #endregion

        #region 模式服务
        public CooItemPatternDTO CreatePattern(CooItemPatternDTO cip)
        {
            // Unlike BulkAdapterPatterns with init, this path assigns no index column number; the
            // pattern keeps whatever isSortStatistic it was sent with.
            return Dto<CooItemPatternDTO>(Bulk(db.CooItemPatterns, new List<CooItemPatternDTO> { cip }, null, null, x => x.ID, "pattern")[0]);
        }

        public List<CooItemPatternDTO> listPattern(string linqExpression)
        {
            return ListOf<CooItemPattern, CooItemPatternDTO>(db.CooItemPatterns, linqExpression);
        }

        /// <summary>
        /// init: the inserted patterns that ask for an index column (isSortStatistic &gt;= 0) get
        /// the next free column number of their type in the category, as IndexColumnMapping reads it.
        /// </summary>
        public void BulkAdapterPatterns(List<CooItemPatternView> insertList, List<CooItemPatternView> updateList, List<CooItemPatternDTO> delIds, bool init)
        {
            // delIds carries whole DTOs, and only their IDs reach Bulk; a null list is replaced by
            // an empty one because Select would throw on null.
            var added = Bulk(db.CooItemPatterns, insertList, updateList, (delIds ?? new List<CooItemPatternDTO>()).Select(x => x.ID), x => x.ID, "pattern");
            // Without init the method stops here, and Bulk has already done all the work.
            if (!init) return;
            // A null isSortStatistic compares false with 0, so only patterns that asked for a
            // column are renumbered.
            foreach (var pattern in added.Where(x => x.isSortStatistic >= 0))
            {
                // A null kind means the pattern's type has no index column, and the pattern ends
                // up with -1.
                var kind = SCS.IndexKind(pattern.pTypeId);
                // Rows are loaded with ToList first, so the IndexKind filter runs in memory; the
                // pattern's own ID is excluded so its requested number does not count as taken.
                var used = db.CooItemPatterns.Where(x => x.companyId == companyId && x.categoryId == pattern.categoryId && x.ID != pattern.ID && x.isSortStatistic >= 0).ToList()
                    .Where(x => SCS.IndexKind(x.pTypeId) == kind).Select(x => x.isSortStatistic.Value).ToList();
                // Kind "g" has 5 slots (0 to 4) and every other kind has 10 (0 to 9). With used
                // {0, 1, 3}, the first free slot is 2; if every slot is used, DefaultIfEmpty
                // yields -1.
                pattern.isSortStatistic = kind == null ? -1 : Enumerable.Range(0, kind == "g" ? 5 : 10).Where(i => !used.Contains(i)).DefaultIfEmpty(-1).First();
            }
            // The new numbers are written in one save, then Touch marks the "pattern" tag as Bulk
            // does.
            db.SaveChanges();
            Touch("pattern");
        }

        public CooItemPatternDTO updatePattern(CooItemPatternDTO cip)
        {
            Bulk(db.CooItemPatterns, null, new List<CooItemPatternDTO> { cip }, null, x => x.ID, "pattern");
            // Same read-back as updateCategory: the reply comes from the stored row, not from cip.
            return Dto<CooItemPatternDTO>(Own(db.CooItemPatterns.Find(cip.ID)));
        }

        public bool delPattern(int patternId)
        {
            // As in delCategory, the existence check has to come before the delete.
            bool had = Own(db.CooItemPatterns.Find(patternId)) != null;
            Bulk<CooItemPattern, CooItemPatternDTO>(db.CooItemPatterns, null, null, new[] { patternId }, x => x.ID, "pattern");
            return had;
        }
        #endregion

        #region 权限服务
        public List<CooItemAuthDTO> listAuth(string linqExpression)
        {
            return ListOf<CooItemAuth, CooItemAuthDTO>(db.CooItemAuths, linqExpression);
        }

        public void BulkAdapterAuths(List<CooItemAuthView> insertList, List<CooItemAuthView> updateList, List<int> delIds)
        {
            // Each view's fields are copied onto the entity. Grantee is then given authStr with
            // one setter for RoleId and one for userPatternId.
            Bulk<CooItemAuth, CooItemAuthView>(db.CooItemAuths, insertList, updateList, delIds, x => x.ID, "Auth",
                (v, e) => { CompareDiff.CopyClassToDTO(v, e); Grantee(v.authStr, g => e.RoleId = g, p => e.userPatternId = p); });
        }

        public bool updateAuth(List<CooItemAuthDTO> lciad)
        {
            // The method always returns true, so the result never reports whether any row changed.
            Bulk(db.CooItemAuths, null, lciad, null, x => x.ID, "Auth");
            return true;
        }
        #endregion

        #region 字段权限
        public List<CooItemColumnAuthDTO> listColumnAuth(string linqExpression)
        {
            return ListOf<CooItemColumnAuth, CooItemColumnAuthDTO>(db.CooItemColumnAuths, linqExpression);
        }

        public void BulkAdapterColumnAuths(List<CooItemColumnAuthView> insertList, List<CooItemColumnAuthView> updateList, List<int> delIds)
        {
            Bulk<CooItemColumnAuth, CooItemColumnAuthView>(db.CooItemColumnAuths, insertList, updateList, delIds, x => x.ID, "columnAuth",
                (v, e) => { CompareDiff.CopyClassToDTO(v, e); Grantee(v.authStr, g => e.roleId = g, p => e.userPatternId = p); });
        }

        /// <summary>Replaces the category's column permissions with the list.</summary>
        public bool updateColumnAuth(List<CooItemColumnAuthDTO> listca, int categoryId)
        {
            // The existing ids are read before Bulk runs, so only rows already in this company's
            // category are deleted. The new list is inserted in the same call. An empty listca
            // leaves the category with no column permissions.
            var oldIds = db.CooItemColumnAuths.Where(x => x.companyId == companyId && x.categoryId == categoryId).Select(x => x.ID).ToList();
            // Every incoming row is forced into categoryId, so a row sent with another category
            // still lands in this one.
            foreach (var columnAuth in listca) columnAuth.categoryId = categoryId;
            Bulk(db.CooItemColumnAuths, listca, null, oldIds, x => x.ID, "columnAuth");
            return true;
        }
        #endregion

        #region IS 状态列服务
        public List<CooStatusDTO> listStatus(string linqExpression)
        {
            return ListOf<CooStatu, CooStatusDTO>(db.CooStatus, linqExpression);
        }

        public List<CooStatusMapDTO> listStatusMap(string linqExpression)
        {
            return ListOf<CooStatusMap, CooStatusMapDTO>(db.CooStatusMaps, linqExpression);
        }

        /// <summary>The statuses of one status field of a category, in their order.</summary>
        public List<CooStatusDTO> listStatusSplit(int cateId, int patternId)
        {
            // The category and pattern filter is applied to the set before ListOf, with null as
            // the expression. Sorting by statusOrder happens on the returned DTOs.
            return ListOf<CooStatu, CooStatusDTO>(db.CooStatus.Where(x => x.categoryId == cateId && x.patternId == patternId), null).OrderBy(x => x.statusOrder).ToList();
        }

        public void BulkAdapterStatus(List<CooStatusDTO> insertList, List<CooStatusDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooStatus, insertList, updateList, delIds, x => x.ID, "status");
        }

        public void BulkAdapterStatusMap(List<CooStatusMapDTO> insertList, List<CooStatusMapDTO> updateList, List<int> delIds)
        {
            // Status maps share the "status" tag with statuses.
            Bulk(db.CooStatusMaps, insertList, updateList, delIds, x => x.ID, "status");
        }

        public CooStatusDTO CreateStatus(CooStatusDTO csDTO)
        {
            return Dto<CooStatusDTO>(Bulk(db.CooStatus, new List<CooStatusDTO> { csDTO }, null, null, x => x.ID, "status")[0]);
        }
        #endregion

        #region 视图服务
        public List<CooViewListDTO> listViewList(string linqExpression)
        {
            return ListOf<CooViewList, CooViewListDTO>(db.CooViewList, linqExpression);
        }

        public void BulkAdapterViews(List<CooViewListDTO> insertList, List<CooViewListDTO> updateList, List<int> delIds)
        {
            // Views, view items and view joins all pass the "ViewList" tag.
            Bulk(db.CooViewList, insertList, updateList, delIds, x => x.ID, "ViewList");
        }

        public void BulkAdapterViewItems(List<CooViewItemDTO> insertList, List<CooViewItemDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooViewItem, insertList, updateList, delIds, x => x.ID, "ViewList");
        }

        public void BulkAdapterViewJoins(List<CooViewJoinDTO> insertList, List<CooViewJoinDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooViewJoins, insertList, updateList, delIds, x => x.ID, "ViewList");
        }

        public List<CooViewItemDTO> listViewItem(string linqExpression)
        {
            return ListOf<CooViewItem, CooViewItemDTO>(db.CooViewItem, linqExpression);
        }

        public List<CooViewJoinDTO> listViewJoins(string linqExpression)
        {
            return ListOf<CooViewJoin, CooViewJoinDTO>(db.CooViewJoins, linqExpression);
        }
        #endregion

        #region 表单服务
        public List<CooPageDTO> listCooPages(string linqExpression)
        {
            return ListOf<CooPage, CooPageDTO>(db.CooPages, linqExpression);
        }

        /// <summary>init: each inserted page gets an element for every pattern of its category.</summary>
        public void BulkAdapterPages(List<CooPageView> insertList, List<CooPageView> updateList, List<int> delIds, bool init)
        {
            var added = Bulk<CooPage, CooPageView>(db.CooPages, insertList, updateList, delIds, x => x.ID, "Page", (v, e) =>
            {
                // pageType is set aside and nulled on the view before the general copy, then set
                // on the entity through an explicit cast to short?. The caller's view object is
                // left with pageType null.
                var pageType = v.pageType;
                v.pageType = null;
                CompareDiff.CopyClassToDTO(v, e);
                e.pageType = (short?)pageType;
            });
            // Nothing more is done without init, or when Bulk inserted no page.
            if (!init || added.Count == 0) return;
            var elements = new List<CooPageElementDTO>();
            foreach (var page in added)
            {
                // Each new page gets one element per pattern of its company and category. eorder
                // is the position after sorting by pOrder, not pOrder itself: patterns with pOrder
                // 3, 7 and 9 get eorder 0, 1 and 2.
                elements.AddRange(db.CooItemPatterns.Where(x => x.companyId == companyId && x.categoryId == page.categoryId).OrderBy(x => x.pOrder).ToList()
                    .Select((p, i) => new CooPageElementDTO { pageId = page.ID, categoryId = page.categoryId, patternId = p.ID, eorder = i }));
            }
            // The elements go through BulkAdapterPageElements, so they are stored under the
            // "Element" tag, not "Page".
            BulkAdapterPageElements(elements, null, null);
        }

        public void BulkAdapterPageElements(List<CooPageElementDTO> insertList, List<CooPageElementDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooPageElements, insertList, updateList, delIds, x => x.ID, "Element");
        }

        public void BulkAdapterNavigate(List<CooNavigateTagDTO> insertList, List<CooNavigateTagDTO> updateList, List<int> delIds)
        {
            // Navigation tags pass the "Page" tag rather than one of their own.
            Bulk(db.CooNavigateTags, insertList, updateList, delIds, x => x.ID, "Page");
        }

        public List<CooNavigateTagDTO> listNavigate(string linqExpression)
        {
            return ListOf<CooNavigateTag, CooNavigateTagDTO>(db.CooNavigateTags, linqExpression);
        }

        public void BulkAdapterPageEvents(List<CooPageEventDTO> insertList, List<CooPageEventDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooPageEvents, insertList, updateList, delIds, x => x.ID, "Event");
        }

        public List<CooPageAuthDTO> listPageAuth(string linqExpression)
        {
            return ListOf<CooPageAuth, CooPageAuthDTO>(db.CooPageAuths, linqExpression);
        }

        public void BulkAdapterPageAuths(List<CooPageAuthView> insertList, List<CooPageAuthView> updateList, List<int> delIds)
        {
            Bulk<CooPageAuth, CooPageAuthView>(db.CooPageAuths, insertList, updateList, delIds, x => x.ID, "PageAuth",
                (v, e) => { CompareDiff.CopyClassToDTO(v, e); Grantee(v.authStr, g => e.roleId = g, p => e.userPatternId = p); });
        }

        public List<CooPageElementDTO> listCooPageElements(string linqExpression)
        {
            return ListOf<CooPageElement, CooPageElementDTO>(db.CooPageElements, linqExpression);
        }

        /// <summary>Writes left and top into each element's property JSON.</summary>
        public void updateElementPositions(List<Cposition> list)
        {
            foreach (var position in list)
            {
                // Ids that Find misses or Own rejects are skipped without an error.
                var element = Own(db.CooPageElements.Find(position.ID));
                if (element == null) continue;
                // An empty property starts a new object, while parsing keeps all existing keys and
                // replaces only left and top; malformed JSON throws from JObject.Parse.
                var property = string.IsNullOrWhiteSpace(element.property) ? new JObject() : JObject.Parse(element.property);
                property["left"] = position.left;
                property["top"] = position.top;
                // The JSON is stored without indentation, and t is set to the time of the change.
                element.property = property.ToString(Newtonsoft.Json.Formatting.None);
                element.t = DateTime.Now;
            }
            // One save covers the whole list, and Touch then marks "Element" once.
            db.SaveChanges();
            Touch("Element");
        }

        public List<CooPageEventDTO> listCooPageEvents(string linqExpression)
        {
            return ListOf<CooPageEvent, CooPageEventDTO>(db.CooPageEvents, linqExpression);
        }
        #endregion

        #region 流程服务 workflow
        public List<CyvaVelFlowDTO> listCyvaVelFlows(string linqExpression)
        {
            return ListOf<CyvaVelFlow, CyvaVelFlowDTO>(db.CyvaVelFlows, linqExpression);
        }

        public void BulkAdapterWorkFlow(List<CyvaVelFlowDTO> insertList, List<CyvaVelFlowDTO> updateList, List<int> delIds)
        {
            Bulk(db.CyvaVelFlows, insertList, updateList, delIds, x => x.ID, "WorkFlow");
        }
        #endregion

        #region 标签
        public List<CooTagAuthDTO> listTagAuth(string linqExpression)
        {
            return ListOf<CooTagAuth, CooTagAuthDTO>(db.CooTagAuths, linqExpression);
        }

        public void BulkAdapterTagAuths(List<CooTagAuthDTO> insertList, List<CooTagAuthDTO> updateList, List<int> delIds)
        {
            Bulk(db.CooTagAuths, insertList, updateList, delIds, x => x.ID, "TagAuth");
        }

        /// <summary>isRole tells whether authStr is a role id or a user pattern id.</summary>
        public void BulkAdapterTagAuthUserRoles(List<CooTagAuthUserRoleView> insertList, List<CooTagAuthUserRoleView> updateList, List<int> delIds)
        {
            Bulk<CooTagAuthUserRole, CooTagAuthUserRoleView>(db.CooTagAuthUserRoles, insertList, updateList, delIds, x => x.ID, "TagAuth", (v, e) =>
            {
                CompareDiff.CopyClassToDTO(v, e);
                // Only one of the two fields is set. A malformed authStr throws from the Guid
                // constructor or from Convert.ToInt32.
                if (v.isRole) e.roleId = new Guid(v.authStr);
                else e.userPatternId = Convert.ToInt32(v.authStr);
            });
        }

        public List<CooTagAuthUserRoleDTO> listTagAuthUserRole(string linqExpression)
        {
            return ListOf<CooTagAuthUserRole, CooTagAuthUserRoleDTO>(db.CooTagAuthUserRoles, linqExpression);
        }

        public List<CooTagNormalDTO> listTags(string linqExpression)
        {
            return ListOf<CooTagNormal, CooTagNormalDTO>(db.CooTagNormals, linqExpression);
        }
        #endregion

        #region 打印模板
        public List<CooTemplateFileDTO> listTemplates(string linqExpression)
        {
            return ListOf<CooTemplateFile, CooTemplateFileDTO>(db.CooTemplateFiles, linqExpression);
        }
        #endregion
    }
}
