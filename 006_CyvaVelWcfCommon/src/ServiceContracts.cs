/*
 * Defines the WCF service contracts shared by client and server: a server-info contract, a large
 * business contract for metadata administration, a test contract, a small arithmetic contract, a
 * file contract and an item contract. The interfaces only declare operations, so all behaviour
 * lives in the classes that implement them. Most metadata entities have a list call taking a
 * string filter and a BulkAdapter call taking separate insert, update and delete collections. That
 * lets one request carry all changes for one entity type. Every parameter and return type must
 * stay serializable by WCF, and renaming an operation or interface changes the wire contract for
 * existing clients.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Data;
using System.IO;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// The explicit Namespace sets the XML namespace used in the generated WSDL and in messages for
    /// this contract. Contracts below without one use WCF's default namespace, so changing either
    /// breaks clients built against the current metadata.
    /// </summary>
    [ServiceContract(Namespace = "http://CyvaVelWSDL/ServerInfo")]
    public interface IServerInfoService
    {
        /// <summary>
        /// 获取服务端的信息
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        ServerInfo GetServerInfo();
        /// <summary>
        /// Takes the user name and both passwords and returns a string, whereas ChangePassword on
        /// IBusinessService takes only the new password and returns nothing. The two don't clash
        /// because WCF names operations within each contract.
        /// </summary>
        [OperationContract]
        string ChangePassword(string UserName, string OldPassword, string NewPassword);
    }

    /// <summary>
    /// Operation names default to the method names, so adding an overload of an existing method in
    /// this interface would need a distinct Name on its OperationContract, or WCF rejects the
    /// contract when it loads.
    /// </summary>
    [ServiceContract]
    public interface IBusinessService
    {
        #region 公司服务
        [OperationContract]
        CompanyDTO GetCurrentCompany();
        /// <summary>
        /// Bulk operations return void but none is marked IsOneWay, so each is request-reply: the
        /// caller waits for the server to finish and receives any fault it raises.
        /// </summary>
        [OperationContract]
        void BulkAdapterUsersAutoGroup(List<CooUsersAutoGroupDTO> insertList, List<CooUsersAutoGroupDTO> delList);
        [OperationContract]
        List<CooUsersAutoGroupDTO> listUsersAutoGroup();
        #endregion


        #region 绑定user到组织机构下的服务

        [OperationContract]
        void BulkAdapterUsersInGroup(List<CooUsersInGroupDTO> insertList, List<CooUsersInGroupDTO> delList);
        [OperationContract]
        List<CooUsersInGroupDTO> listUsersInGroupDTO();
        #endregion

        #region 组织结构服务

        /// <summary>
        /// Deletions here are identified by Guid while inserts and updates carry whole DTOs. The
        /// key type of the delete list varies by entity (int, Guid, string or whole objects), so
        /// each bulk call has to be filled with the matching key.
        /// </summary>
        [OperationContract]
        void BulkAdapterGroups(List<CooCategoryGroupDTO> insertList, List<CooCategoryGroupDTO> updateList, List<Guid> delList);
        [OperationContract]
        List<CooCategoryGroupDTO> listCategoryGroupDTO();
        #endregion

        #region App 权限服务

        /// <summary>
        /// The linqExpression argument is a plain string carried as-is in the message, so the
        /// contract itself cannot check its syntax; any error in the filter surfaces only from the
        /// service during the call.
        /// </summary>
        [OperationContract]
        List<CooAppDTO> listApps(string linqExpression);
        [OperationContract]
        void BulkAdapterApps(List<CooAppDTO> insertList, List<CooAppDTO> updateList, List<int> delIds);

        #endregion

        #region 改密码服务

        /// <summary>
        /// This overload takes only the new password; no user name is passed, so the account it
        /// applies to is not part of this signature.
        /// </summary>
        [OperationContract]
        void ChangePassword(string newPassword);

        #endregion

        #region 分类服务

        [OperationContract]
        CooCategoryDTO CreateCategory(string categoryName);
        [OperationContract]
        List<CooCategoryAuthDTO> listCategoryAuth(string linqExpression);
        [OperationContract]
        void BulkAdapterCategoryAuth(List<CooCategoryAuthDTO> insertList, List<CooCategoryAuthDTO> updateList, List<int> delIds);
        [OperationContract]
        List<CooCategoryDTO> listCategory(string linqExpression);
        [OperationContract]
        CooCategoryDTO updateCategory(CooCategoryDTO cc);
        [OperationContract]
        void BulkAdapterCategory(List<CooCategoryDTO> insertList, List<CooCategoryDTO> updateList, List<int> delIds);
        [OperationContract]
        bool delCategory(int categoryId);
        #endregion

        #region 部门服务

        [OperationContract]
        List<DepartmentDTO> listDepartment(string linqExpression);
        [OperationContract]
        void BulkAdapterDepartment(List<DepartmentDTO> insertList, List<DepartmentDTO> updateList, List<int> delIds);
        #endregion

        #region 模板

        [OperationContract]
        void BulkAdapterFamily(List<CooFamilyDTO> insertList, List<CooFamilyDTO> updateList, List<int> delIds);
        [OperationContract]
        List<CooFamilyDTO> listFamily(string linqExpression);
        #endregion

        #region 用户
        [OperationContract]
        List<aspnet_UsersDTO> listUsers(string linqExpression);
        [OperationContract]
        List<cUser> listCusers(string linqExpression);
        /// <summary>
        /// Inserts and updates use UserViewDTO and deletions use string keys, while listUsers
        /// returns aspnet_UsersDTO, so records read from listUsers cannot be sent back here
        /// unchanged.
        /// </summary>
        [OperationContract]
        void BulkAdapterUsers(List<UserViewDTO> insertList, List<UserViewDTO> updateList, List<string> delStrs);

        #endregion

        #region Role 角色服务
        [OperationContract]
        string CreateRoles(string roleName, string roleDesc);

        [OperationContract]
        List<CooItemRoleDTO> listRolesDTO(string linqExpression);

        [OperationContract]
        List<UserViewDTO> listUserView(string linqExpression);


        /// <summary>
        /// Returns an untyped DataTable instead of a DTO list, so its columns are not described by
        /// the contract's data types and callers must know them by name.
        /// </summary>
        [OperationContract]
        DataTable listRoles();
        [OperationContract]
        bool updateRoles(string roleId, string roleName, string roleDesc, int categoryId);
        /// <summary>
        /// Role ids are strings throughout this group: CreateRoles returns a string, updateRoles
        /// and delRoles take a string roleId, and deletions here are string keys.
        /// </summary>
        [OperationContract]
        void BulkAdapterRoles(List<CooItemRoleDTO> insertList, List<CooItemRoleDTO> updateList, List<string> delStrs);
        [OperationContract]
        bool delRoles(string roleId);
        [OperationContract]
        List<aspnet_UsersInRolesDTO> listAspnet_UsersInRoles(string linqExpression);

        #endregion

        #region 模式服务
        [OperationContract]
        CooItemPatternDTO CreatePattern(CooItemPatternDTO cip);
        [OperationContract]
        List<CooItemPatternDTO> listPattern(string linqExpression);
        /// <summary>
        /// Deletions are passed as full CooItemPatternDTO objects rather than ids, and the extra
        /// init flag is sent along with them. Inserts and updates use CooItemPatternView, not the
        /// DTO type that listPattern returns.
        /// </summary>
        [OperationContract]
        void BulkAdapterPatterns(List<CooItemPatternView> insertList, List<CooItemPatternView> updateList, List<CooItemPatternDTO> delIds, bool init);
        [OperationContract]
        CooItemPatternDTO updatePattern(CooItemPatternDTO cip);
        [OperationContract]
        bool delPattern(int patternId);
        #endregion

        #region 权限服务

        [OperationContract]
        List<CooItemAuthDTO> listAuth(string linqExpression);
        [OperationContract]
        void BulkAdapterAuths(List<CooItemAuthView> insertList, List<CooItemAuthView> updateList, List<int> delIds);
        [OperationContract]
        bool updateAuth(List<CooItemAuthDTO> lciad);
        #endregion

        #region 字段权限
        [OperationContract]
        List<CooItemColumnAuthDTO> listColumnAuth(string linqExpression);
        [OperationContract]
        void BulkAdapterColumnAuths(List<CooItemColumnAuthView> insertList, List<CooItemColumnAuthView> updateList, List<int> delIds);
        [OperationContract]
        bool updateColumnAuth(List<CooItemColumnAuthDTO> listca, int categoryId);
        #endregion

        #region IS 状态列服务
        [OperationContract]
        List<CooStatusDTO> listStatus(string linqExpression);
        [OperationContract]
        List<CooStatusMapDTO> listStatusMap(string linqExpression);
        /// <summary>
        /// Takes a category id and a pattern id rather than a filter string, unlike the other
        /// status queries in this group.
        /// </summary>
        [OperationContract]
        List<CooStatusDTO> listStatusSplit(int cateId, int patternId);
        [OperationContract]
        void BulkAdapterStatus(List<CooStatusDTO> insertList, List<CooStatusDTO> updateList, List<int> delIds);
        [OperationContract]
        void BulkAdapterStatusMap(List<CooStatusMapDTO> insertList, List<CooStatusMapDTO> updateList, List<int> delIds);

        [OperationContract]
        CooStatusDTO CreateStatus(CooStatusDTO csDTO);
        #endregion

        #region 视图服务
        [OperationContract]
        List<CooViewListDTO> listViewList(string linqExpression);
        [OperationContract]
        void BulkAdapterViews(List<CooViewListDTO> insertList, List<CooViewListDTO> updateList, List<int> delIds);
        [OperationContract]
        void BulkAdapterViewItems(List<CooViewItemDTO> insertList, List<CooViewItemDTO> updateList, List<int> delIds);
        [OperationContract]
        void BulkAdapterViewJoins(List<CooViewJoinDTO> insertList, List<CooViewJoinDTO> updateList, List<int> delIds);
        [OperationContract]
        List<CooViewItemDTO> listViewItem(string linqExpression);
        #endregion

        #region 表单服务
        [OperationContract]
        List<CooPageDTO> listCooPages(string linqExpression);
        /// <summary>
        /// Like BulkAdapterPatterns, this takes an init flag alongside the three change lists, and
        /// its inserts and updates use CooPageView rather than the CooPageDTO returned by
        /// listCooPages.
        /// </summary>
        [OperationContract]
        void BulkAdapterPages(List<CooPageView> insertList, List<CooPageView> updateList, List<int> delIds,bool init);
        [OperationContract]
        void BulkAdapterPageElements(List<CooPageElementDTO> insertList, List<CooPageElementDTO> updateList, List<int> delIds);
        [OperationContract]
        void BulkAdapterNavigate(List<CooNavigateTagDTO> insertList, List<CooNavigateTagDTO> updateList, List<int> delIds);
        [OperationContract]
        List<CooNavigateTagDTO> listNavigate(string linqExpression);
        [OperationContract]
        void BulkAdapterPageEvents(List<CooPageEventDTO> insertList, List<CooPageEventDTO> updateList, List<int> delIds);
        [OperationContract]
        List<CooPageAuthDTO> listPageAuth(string linqExpression);
        [OperationContract]
        void BulkAdapterPageAuths(List<CooPageAuthView> insertList, List<CooPageAuthView> updateList, List<int> delIds);
        [OperationContract]
        List<CooPageElementDTO> listCooPageElements(string linqExpression);
        /// <summary>
        /// Carries a single list of Cposition values rather than element DTOs, with no separate
        /// insert or delete lists.
        /// </summary>
        [OperationContract]
        void updateElementPositions(List<Cposition> list);
        [OperationContract]
        List<CooPageEventDTO> listCooPageEvents(string linqExpression);
        #endregion

        #region 流程服务 workflow
        [OperationContract]
        List<CyvaVelFlowDTO> listCyvaVelFlows(string linqExpression);
        [OperationContract]
        void BulkAdapterWorkFlow(List<CyvaVelFlowDTO> insertList, List<CyvaVelFlowDTO> updateList, List<int> delIds);

        #endregion
        #region 标签
        [OperationContract]
        List<CooTagAuthDTO> listTagAuth(string linqExpression);
        [OperationContract]
        void BulkAdapterTagAuths(List<CooTagAuthDTO> insertList, List<CooTagAuthDTO> updateList, List<int> delIds);
        [OperationContract]
        void BulkAdapterTagAuthUserRoles(List<CooTagAuthUserRoleView> insertList, List<CooTagAuthUserRoleView> updateList, List<int> delIds);
        [OperationContract]
        List<CooTagAuthUserRoleDTO> listTagAuthUserRole(string linqExpression);
        [OperationContract]
        List<CooTagNormalDTO> listTags(string linqExpression);
        #endregion

        [OperationContract]
        List<CooViewJoinDTO> listViewJoins(string linqExpression);

        #region 打印模板
        [OperationContract]
        List<CooTemplateFileDTO> listTemplates(string linqExpression);
        #endregion 

    }

    /// <summary>
    /// Uses its own explicit namespace, distinct from the server-info contract, and exchanges the
    /// WSDLMessage and WSDLReturnMessage wrapper types.
    /// </summary>
    [ServiceContract(Namespace = "http://CyvaVelWSDL/Service")]
    public interface ICooWebService
    {
        [OperationContract]
        WSDLReturnMessage testData(WSDLMessage wmsg);
    }

    /// <summary>
    /// A minimal contract with one integer operation; it sets no namespace, so it uses WCF's
    /// default.
    /// </summary>
    [ServiceContract]
    public interface IExampleService
    {
        [OperationContract]
        int Sum(int a, int b);
    }




    [ServiceContract]
    public interface ICooFileService
    {

        /// <summary>
        /// Returns a Stream, which WCF can send as a raw message body. Whether it is actually
        /// streamed or buffered depends on the binding's transfer mode, which these contracts do
        /// not set.
        /// </summary>
        [OperationContract]
        Stream GetFile(string virtualPath);
        /// <summary>
        /// Uploads take a FileUploadMessage and answer with FileUploadMessageReturn; the template
        /// upload below uses FileUploadTemplateMessage but the same return type.
        /// </summary>
        [OperationContract]
        FileUploadMessageReturn  PutFile(FileUploadMessage msg);

        [OperationContract]
        void calculateFileSize(int companyId);

        [OperationContract]
        void DeleteFile(string virtualPath);

        /// <summary>
        /// Deletes by numeric id plus category id, as an alternative to DeleteFile's virtual path.
        /// </summary>
        [OperationContract]
        void DeleteFileByID(int id,int cateid);
        [OperationContract]
        void updateTemplateCacheTime();

        #region 模板服务

        #region 模板服务
        [OperationContract]
        Stream GetTemplateFile(string virtualPath);
        [OperationContract]
        FileUploadMessageReturn PutTemplateFile(FileUploadTemplateMessage msg);
        #endregion
        #endregion

    }
    /// <summary>
    /// Item operations identify the data set by category id and page id and pass field values as
    /// ItemValuePair and ListItemValuePair collections.
    /// </summary>
    [ServiceContract]
    public interface ICooItemService
    {
        #region 实体服务
        [OperationContract]
        String bulkCreateItem(List<ListItemValuePair> list, int cateId, int pageId);
        /// <summary>
        /// updateList maps an int key to its ItemValuePair list, while tlist carries
        /// ListItemValuePair values. Both this and bulkCreateItem return a String whose content the
        /// contract does not define.
        /// </summary>
        [OperationContract]
        String bulkUpdateItem(Dictionary<int, List<ItemValuePair>> updateList, int cateId, List<ListItemValuePair> tlist, int pageId);

        [OperationContract]
        bool updateCreateItem(List<ListItemValuePair> list,  int pageId);
        [OperationContract]
        void updateCreateItemExtension(List<ListItemValuePair> list, int pageId, List<ItemValuePair> lst);
        [OperationContract]
        bool TestSearch(List<SearchCondition> listSC, int categoryId, int pageIndex, int pageSize, List<CooItemPatternDTO> listPatterns, List<CooViewJoinDTO> listviewjoins, int pageId, String eventSource);

        [OperationContract]
        List<string> ListCooItemGroup(List<SearchCondition> listSC, int categoryId, List<CooViewJoinDTO> listviewjoins, int pageId, int formatPageId, int maxSize, List<GroupCondition> lgc);

        
        /// <summary>
        /// Out parameters are not references across WCF; they travel back in the reply message next
        /// to the String result, so outJoins and subRelated are only filled once the call returns.
        /// </summary>
        [OperationContract]
        String DetailCooItem(int itemId, int pageId, out List<CooItemJoinDTO> outJoins, out Dictionary<int, List<string>> subRelated);
        /// <summary>
        /// ret2 is returned in the reply the same way. relatedSearchConditions maps an int key to
        /// its own SearchCondition list.
        /// </summary>
        [OperationContract]
        DynamicPage ListCooItem2(List<SearchCondition> listSC, int categoryId, int pageIndex, int pageSize,out Dictionary<string, List<string>> ret2, int pageId, Dictionary<int, List<SearchCondition>> relatedSearchConditions);
        [OperationContract]
        int ListCount(int categoryId);
        /// <summary>
        /// Unlike ListCooItem2, this takes patterns, view joins and a formatPageId explicitly and
        /// returns its extra data as a string-to-string outlist.
        /// </summary>
        [OperationContract]
        DynamicPage ListCooItem(List<SearchCondition> listSC, int categoryId, int pageIndex, int pageSize, List<CooItemPatternDTO> listPatterns, List<CooViewJoinDTO> listviewjoins, out Dictionary<string, string> outlist, int pageId, int formatPageId);
        [OperationContract]
        bool TestListCooItem(List<SearchCondition> listSC, int categoryId, List<CooItemPatternDTO> listPatterns, List<CooViewJoinDTO> listviewjoins, int pageId, String eventSource);
        [OperationContract]
        bool UpdateCooItem(ListItemValuePair lvp, int pageId);
        [OperationContract]
        void UpdateComplexItem(int pageId, ListItemValuePair complexItem, Dictionary<int, int> deletedItems);
        #endregion

        #region IM 消息服务接口
        [OperationContract]
        CooMessageRWListDTO ListCooMessage(List<LogSearchCondition> listSc, int categoryId, int pageIndex, int pageSize);
        [OperationContract]
        bool CreateMSG(CooMessageRWDTO cmsg, List<CooTagAuthListDTO> taglist);
        [OperationContract]
        bool ReplyMessage(CooMessageRWDTO cmsg);
        [OperationContract]
        List<CooMessageRWDTO> SingleMessage(int messageId, bool setRead);
        [OperationContract]
        void Fileback(int messageId);
        #endregion

        #region 实体日志服务
        [OperationContract]
        List<CooLogDTO> GetLogByItemId(int itemId, int cateId);
        [OperationContract]
        List<CyvaVelFlowLogDTO> GetWorkFlowLogByItemId(int itemId, int cateId);
        #endregion
        #region 实体删除服务和找回删除服务
        [OperationContract]
        void DeleteItemByID(int itemId, int cateId);
        /// <summary>
        /// FakeDeleteItemByID and FindBack take the same parameters, a list of ids and a category
        /// id, whereas DeleteItemByID takes a single id.
        /// </summary>
        [OperationContract]
        void FakeDeleteItemByID(List<int> ids, int cateId);
        [OperationContract]
        void FindBack(List<int> ids, int cateId);
        #endregion


        /// <summary>
        /// Returns an int and receives the pattern list from the caller along with the pattern id
        /// and the raw string data.
        /// </summary>
        [OperationContract]
        int checkData(int cateId, int patternID, String data, List<CooItemPatternDTO> listcip);

        [OperationContract]
        bool CheckUnique(String s, CooItemPatternDTO cp, int itemId);


        /// <summary>
        /// Takes no arguments and returns nothing; as a request-reply operation, the caller still
        /// waits until the service has handled it.
        /// </summary>
        [OperationContract]
        void startCache();
    }
}
