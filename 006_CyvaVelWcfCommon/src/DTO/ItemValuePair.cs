/*
 * Transport types for dynamic items. An ItemValuePair holds one value keyed by pattern, and a
 * ListItemValuePair gathers such pairs into one item with nested related items. DataWrap,
 * ReturnWrap, DynamicPage2, DynamicPage3 and ListItemCross wrap items, lists or tables as results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class ItemValuePair
    {
        public int patternId { get; set; }
        public int ptyeId { get; set; }
        /// <summary>
        /// Typed as object, so any serializer in use must handle whatever runtime type is stored
        /// here.
        /// </summary>
        public object value { get; set; }
        
        public ItemValuePair(int pid, int ptid, Object v)
        {
            this.patternId = pid;
            this.ptyeId = ptid;         
            this.value = v;
        }

        /// <summary>
        /// Lets the type be built with object initializers; patternId and ptyeId then stay 0 and
        /// value stays null.
        /// </summary>
        public ItemValuePair(){}
    }

    [Serializable]
    public class IdWrap {
        public int ID { get; set; }
        public Guid SERVER_IDENTITY { get; set; }

        public IdWrap(){ }
        /// <summary>
        /// Fills both properties at once; the parameterless constructor leaves ID at 0 and
        /// SERVER_IDENTITY at Guid.Empty.
        /// </summary>
        public IdWrap(int id,Guid server_identity)
        {
            this.ID = id;
            this.SERVER_IDENTITY = server_identity;
        }
    }

    /// <summary>
    /// KnownType tells the DataContractSerializer which concrete types may appear where a member is
    /// declared as object or a base type, such as the values inside list.
    /// </summary>
    [KnownType(typeof(CooItemJoinMultiDTO))]         
    [KnownType(typeof(AttachmentDTO))]
    [KnownType(typeof(CooTagNormalDTO))]
    [KnownType(typeof(KeyValuePair<string,CooItemJoinDTO>))]
    [KnownType(typeof(CooItemJoinDTO))]
    [Serializable]
    public class ListItemValuePair
    {
        public Nullable<Guid> server_identity { get; set; }
        public int itemId { get; set; }
        public string ga { get; set; }
        public string gb { get; set; }
        public string gc { get; set; }
        public string g { get; set; }
        public int categoryId { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until a caller assigns it.
        /// </summary>
        public List<ItemValuePair> list { get; set; }
        /// <summary>
        /// Holds more ListItemValuePair items, so one item can carry a tree of related items of any
        /// depth.
        /// </summary>
        public List<ListItemValuePair> relatedList { get; set; }

    }

    [Serializable]
    public class ReturnWrap{
        public object data { get; set; }
        /// <summary>
        /// returnCode is a string here but an int in DataWrap, so code checking both kinds of
        /// result must convert one of them.
        /// </summary>
        public string returnCode { get; set; }
        public string message { get; set; }
        public int returnType { get; set; }
        public object d { get; set; }
    }

    [Serializable]
    public class DataWrap {
        public List<ListItemValuePair> data { get; set; }
        public int returnCode { get; set; }
        public string message { get; set; }
    }

    [Serializable]
    public class DynamicPage2
    {
        public List<object> listItems { get; set; }
        public int itemCount { get; set; }
        public string StatisticsSTR { get; set; }
    }

    [Serializable]
    public class DynamicPage3
    {
        /// <summary>
        /// Carries its items as a DataTable, and outlist adds more named tables keyed by string.
        /// DynamicPage2 carries the same count and StatisticsSTR but holds its items in a
        /// List&lt;object&gt;.
        /// </summary>
        public System.Data.DataTable listItems { get; set; }
        public int itemCount { get; set; }
        public string StatisticsSTR { get; set; }
        public Dictionary<string, System.Data.DataTable> outlist { get; set; }
    }

    [Serializable]
    public class ListItemCross
    {
        /// <summary>
        /// mainId and relatedId are non-nullable ints that read 0 when unset; clist holds the items
        /// for the pair.
        /// </summary>
        public int mainId { get; set; }
        public int relatedId { get; set; }
        public List<ListItemValuePair> clist { get; set; }
    }

    /// <summary>
    /// Has no members, so an instance carries no data.
    /// </summary>
    [Serializable]
    public class LocationDTO
    {
    }
}
