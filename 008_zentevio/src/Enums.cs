/*
 * The codes zentevio switches on: the field types that CooItemPatternDTO.pTypeId carries and the
 * search operations of SearchCondition.operation; sqlReplace3 (GETDATA.sqlReplace3.cs) reads them.
 */
namespace zentevio
{
    /// <summary>Field types by the pTypeId sqlReplace3 handles them under.</summary>
    public enum PropertyType
    {
        Integer = 2,
        Float = 3,
        Date = 4,
        String = 5,
        DateTime = 6,
        Formula = 7,
        Location = 12,
        Object = 13,
        Reference = 14,
        /// <summary>Filters the table's own status column.</summary>
        Status = 15,
        Id = 16,
        MultiSelect = 17,
        Tree = 18,
        Select = 19,
        HtmlText = 23,
        Time = 24,
        Money = 25,
        Salary = 26,
    }

    /// <summary>SearchCondition.orderBy: 0 or null means no ordering.</summary>
    public enum OrderType
    {
        asc = 1,
        desc = 2,
    }

    /// <summary>SearchCondition.operation; the 或者… forms (above 9) join with "or".</summary>
    public enum OperationType
    {
        空白 = 0,
        等于 = 1,
        小于 = 2,
        大于 = 3,
        不等于 = 4,
        /// <summary>In a comma list.</summary>
        介于 = 5,
        包含 = 6,
        大于等于 = 7,
        小于等于 = 8,
        不包含 = 9,
        或者为空 = 10,
        或者Is = 11,
        或者小于 = 12,
        或者大于 = 13,
        或者不包含 = 14,
        或者介于 = 15,
        或者包含 = 16,
        或者大于等于 = 17,
        或者小于等于 = 18,
    }

    /// <summary>Operation of the identity-list condition mergeColumn adds (an in-list).</summary>
    public enum CreateTableTypeEnum
    {
        CYVAVEL_TABLE_MAJOR = 5,
    }

    /// <summary>Field type of the identity-list condition mergeColumn adds (a Guid column).</summary>
    public enum WhereConditionTypeEnum
    {
        CYVAVEL_NOT_IN = 12,
    }
}

namespace CyvaVel
{
    /// <summary>Component kinds of the import (dataop.DataTable2ListItem), by pTypeId.</summary>
    public enum EnumComponentType
    {
        cAccount = 2,
        cAutoAllocateAccount = 3,
        cFilledAccount = 4,
        /// <summary>A user, given by name (XingMing).</summary>
        姓名 = 12,
        /// <summary>A status, given by name.</summary>
        AccountLogin = 13,
        AccountRelation = 14,
        cMultiAccountsLogin = 15,
        cAutoIdentity = 16,
        /// <summary>Several statuses, given by name.</summary>
        cMultiEpicPhaseStatus = 17,
        /// <summary>Several users, given by name.</summary>
        cMultiUsers = 19,
    }
}
