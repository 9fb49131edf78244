/*
 * Holds a result page and a set of per-item record types sent between the service and its callers.
 * DynamicPage carries items as strings plus a total count and a statistics string. The other types
 * hold typed cell values, joins, orders, patterns, roles, logs, messages and navigation tags.
 * Every member is an auto-property with no logic, so consumers handle all validation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    /// <summary>
    /// KnownType registers AttachmentDTO, cUser, CooTagNormalListDTO and CooItemJoinDTO with
    /// DataContractSerializer. Instances of those types are then accepted wherever a member is
    /// declared as object or as a base type.
    /// </summary>
    [Serializable]
    [KnownType(typeof(AttachmentDTO))]
    [KnownType(typeof(cUser))]
    [KnownType(typeof(CooTagNormalListDTO))]
    [KnownType(typeof(CooItemJoinDTO))]
    public class DynamicPage
    {
        /// <summary>
        /// Nothing ties itemCount to listItems.Count: a page can hold 20 strings while itemCount
        /// reports 135.
        /// </summary>
        public List<string> listItems { get; set; }
        public int itemCount { get; set; }   //表格总长度 ，用于显示表格的分页
        public string StatisticsSTR { get; set; }
    }

    /// <summary>
    /// Typed value row whose data is a nullable double. It shares companyId, categoryId, patternId,
    /// itemId and t with the int, DateTime and Guid variants.
    /// </summary>
    [Serializable]
    public class CooItemFloatDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public double? data { get; set; }
        public int? patternId { get; set; }
        public int? itemId { get; set; }
        public DateTime? t { get; set; }
    }

    /// <summary>
    /// statusIds is held as one string for an itemId and patternId, and this class imposes no
    /// format on it.
    /// </summary>
    [Serializable]
    public class CooItemGroupDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? itemId { get; set; }
        public int? patternId { get; set; }
        public string statusIds { get; set; }
        public DateTime? t { get; set; }
    }

    /// <summary>
    /// Int variant of the typed value rows. Because data is nullable, a stored zero and a missing
    /// value stay distinct.
    /// </summary>
    [Serializable]
    public class CooItemIntDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public int? data { get; set; }
        public int? patternId { get; set; }
        public int? itemId { get; set; }
        public DateTime? t { get; set; }
    }



    /// <summary>
    /// Links a baseId in baseCategoryId to a joinId in joinCategoryId. It is one of the types
    /// DynamicPage registers as known.
    /// </summary>
    [Serializable]
    public class CooItemJoinDTO
    {
        public int ID { get; set; }
        public int? baseId { get; set; }
        public int? joinId { get; set; }
        public int? companyId { get; set; }
        public int? joinCategoryId { get; set; }
        public DateTime? t { get; set; }
        public int? baseCategoryId { get; set; }
    }


    /// <summary>
    /// Same members as CooItemJoinDTO, except that joinId is a string rather than an int, so
    /// copying between the two needs a conversion. It carries no Serializable attribute.
    /// </summary>
    public class CooItemJoinMultiDTO
    {
        public int ID { get; set; }
        public int? baseId { get; set; }
        public string joinId { get; set; }
        public int? companyId { get; set; }
        public int? joinCategoryId { get; set; }
        public DateTime? t { get; set; }
        public int? baseCategoryId { get; set; }
    }

    /// <summary>
    /// Ordering settings for a patternId. orderType, isUnique and isDefaultOrder are nullable
    /// flags, so null is a third state apart from true and false.
    /// </summary>
    [Serializable]
    public class CooItemOrderDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public int? patternId { get; set; }
        public bool? orderType { get; set; }
        public bool? isUnique { get; set; }
        public bool? isDefaultOrder { get; set; }
    }

    /// <summary>
    /// Field definition within a category, with names, type, order and validation flags. parentPId
    /// is a non-nullable int that defaults to 0, while ParentID is a separate nullable int. The two
    /// names differ only in case, so they are easy to confuse.
    /// </summary>
    [Serializable]
    public class CooItemPatternDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public string pName { get; set; }
        public int? pTypeId { get; set; }
        public int? pOrder { get; set; }
        public string eName { get; set; }
        public string validator { get; set; }
        public bool? required { get; set; }
        public bool? disabled { get; set; }
        public bool? isUnique { get; set; }
        public int? isSortStatistic { get; set; }
        public DateTime? t { get; set; }
        public string property { get; set; }
        public int parentPId { get; set; }
        /// <summary>Column the pattern is read as in a view ("alias [..]"); cptColName "ID" marks a category's key.</summary>
        public string alias { get; set; }
        public string cptColName { get; set; }
        public string displayItem3 { get; set; }
        public string t_rootCol { get; set; }
        public string showInAdd { get; set; }
        /// <summary>
        /// parentblook is a plain bool, unlike the nullable flags above, so an unset value reads as
        /// false.
        /// </summary>
        public bool parentblook { get; set; }
        public bool? category_sortBack { get; set; }
        public int? Xindex { get; set; }
        /// <summary>The page element the pattern belongs to on a search form.</summary>
        public int? ParentID { get; set; }
    }


    /// <summary>
    /// pTypeName sits beside pTypeId. listType holds ComboBoxPairsInt entries, each pairing a
    /// string key with an int value.
    /// </summary>
    [Serializable]
    public class CooItemPatternView
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public string pName { get; set; }
        public int? pTypeId { get; set; }
        public int? pOrder { get; set; }
        public string eName { get; set; }
        public string validator { get; set; }
        public bool? required { get; set; }
        public string pTypeName { get; set; }
        public bool? disabled { get; set; }
        public bool? isUnique { get; set; }
        public int? isSortStatistic { get; set; }
        public List<ComboBoxPairsInt> listType { get; set; }
    }

    /// <summary>
    /// Matches CooItemPatternView except that isSortStatistic is a nullable bool rather than a
    /// nullable int. Copying between the two types needs that one field converted.
    /// </summary>
    [Serializable]
    public class CooItemPatternView2
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public string pName { get; set; }
        public int? pTypeId { get; set; }
        public int? pOrder { get; set; }
        public string eName { get; set; }
        public string validator { get; set; }
        public bool? required { get; set; }
        public string pTypeName { get; set; }
        public bool? disabled { get; set; }
        public bool? isUnique { get; set; }
        public bool? isSortStatistic { get; set; }
        public List<ComboBoxPairsInt> listType { get; set; }
    }






    /// <summary>
    /// Role record keyed by a non-nullable Guid RoleId and scoped by an optional companyId and
    /// categoryId.
    /// </summary>
    [Serializable]
    public class CooItemRoleDTO
    {
        public System.Guid RoleId { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public string RoleName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Same members as CooItemRoleDTO plus a categoryName string.
    /// </summary>
    [Serializable]
    public class RoleView
    {
        public System.Guid RoleId { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public string RoleName { get; set; }
        public string Description { get; set; }
        public string categoryName { get; set; }
    }


    /// <summary>
    /// userIds is a single string for an itemId and patternId, and this class gives it no format.
    /// </summary>
    [Serializable]
    public class CooItemUserGroupDTO
    {
        public int ID { get; set; }
        public int? companyId { get; set; }
        public int? itemId { get; set; }
        public int? patternId { get; set; }
        public string userIds { get; set; }
        public DateTime? t { get; set; }
    }

    /// <summary>
    /// Log entry holding Logtxt, an optional Loguser Guid and LogTime, plus the itemId, categoryId
    /// and Logpattern it refers to. ctype is a free string.
    /// </summary>
    [Serializable]
    public class CooLogDTO
    {
        public int ID { get; set; }
        public string Logtxt { get; set; }
        public System.Guid? Loguser { get; set; }
        public DateTime? LogTime { get; set; }
        public int? Logpattern { get; set; }
        public int? itemId { get; set; }
        public int? categoryId { get; set; }
        public string ctype { get; set; }
        public int? companyId { get; set; }
    }


    /// <summary>
    /// Message row whose creator and replyUser are Guids and whose parentId has the same int type
    /// as ID. needFeedBack is an Int16, and tagAuthList attaches CooTagAuthListDTO entries.
    /// </summary>
    [Serializable]
    public class CooMessageRWDTO
    {
        public int ID { get; set; }
        public int? itemId { get; set; }
        public Guid? creator { get; set; }
        public int? parentId { get; set; }
        public string mContent { get; set; }
        public DateTime? updateTime { get; set; }
        public DateTime? createTime { get; set; }
        public bool? isRoot { get; set; }
        public int? status { get; set; }
        public int? mCount { get; set; }
        public int? companyId { get; set; }
        public Guid? replyUser { get; set; }
        public Int16? needFeedBack { get; set; }
        public int? categoryId { get; set; }
        public List<CooTagAuthListDTO> tagAuthList { get; set; }
        public bool? isRead { get; set; }
        public bool? isReply { get; set; }
    }

    /// <summary>
    /// Display form of CooMessageRWDTO in which creator and replyUser are strings, so those Guids
    /// must be turned into text when it is filled. It also adds tag, categoryName, FileBack and two
    /// extra flag fields.
    /// </summary>
    [Serializable]
    public class CooMessageViewDTO
    {
        public int ID { get; set; }
        public int? itemId { get; set; }
        public string creator { get; set; }
        public int? parentId { get; set; }
        public string mContent { get; set; }
        public DateTime? updateTime { get; set; }
        public DateTime? createTime { get; set; }
        public bool? isRoot { get; set; }
        public int? status { get; set; }
        public int? mCount { get; set; }
        public int? companyId { get; set; }
        public string replyUser { get; set; }
        public short? needFeedBack { get; set; }
        public int? categoryId { get; set; }
        public List<CooTagAuthListDTO> tagAuthList { get; set; }
        public bool? isRead { get; set; }
        public bool? isReply { get; set; }

        public string tag { get; set; }
        /// <summary>
        /// BooleanPropertyOnObjectBoundToRow is a nullable bool. BoolNeedFeedBack is a nullable
        /// int, separate from the short needFeedBack above.
        /// </summary>
        public bool? BooleanPropertyOnObjectBoundToRow { get; set; }
        public int? BoolNeedFeedBack { get; set; }

        /// <summary>
        /// 记录我的反馈内容，用于我的任务的显示
        /// </summary>
        public string FileBack { get; set; }

        public string categoryName { get; set; }
    }


    /// <summary>
    /// One page of messages. itemCount, feedbackCount and unreadCount are not computed from
    /// listItems, so whoever fills the object must set all three.
    /// </summary>
    [Serializable]
    public class CooMessageRWListDTO
    {
        public List<CooMessageRWDTO> listItems { get; set; }
        public int itemCount { get; set; }
        public int feedbackCount { get; set; }
        public int unreadCount { get; set; }

    }

    /// <summary>
    /// Navigation tag entry for a pageId, with a parentId, a vorder, a display name, a MetaData
    /// string and a tagId.
    /// </summary>
    [Serializable]
    public class CooNavigateTagDTO
    {
        public int ID { get; set; }
        public int? pageId { get; set; }
        public int? parentId { get; set; }
        public string MetaData { get; set; }
        public int? vorder { get; set; }
        public string navigateName { get; set; }
        public int? companyId { get; set; }
        public int? categoryId { get; set; }
        public int? tagId { get; set; }
        public DateTime? t { get; set; }
    }
}
