/*
 * Marks records of a category table as recycled by setting their status to 0 instead of deleting
 * rows. MoveTableToRecycleBin gathers ID or server_identity keys from dynamic records, then runs
 * one UPDATE on the table named from mainCategoryId over db_conn.
 */
using System;
using System.Collections.Generic;

using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.SQLWrap;




//AliDayu短信平台


//AliYun短信平台SDK

namespace zentevio
{
    public partial class GETDATA :  ZENTEVIOBase
    {
    }
    public class PUSHDATA :  ZENTEVIOBase
    {
        /// <summary>
        /// Uses reflection on the runtime type's public properties, so members exposed only through
        /// dynamic dispatch are not found.
        /// </summary>
        public static bool IsPropertyExist(dynamic settings, string name)
        {
            return settings.GetType().GetProperty(name) != null;
        }

        public ReturnWrap MoveTableToRecycleBin(ZENTEVIOTable mt)
        {
            List<dynamic> records = mt.list;
            var mainCategoryId = mt.mainCategoryId;
            ReturnWrap retWrap = new ReturnWrap();
            List<Guid?> identities = new List<Guid?>();
            List<int?> ids = new List<int?>();

            foreach (var item in records)
            {
                // A key whose value is null (an unsaved record) is skipped.
                if (IsPropertyExist(item, "ID") && item.ID != null)
                    ids.Add((int?)item.ID);

                if (IsPropertyExist(item, "server_identity") && item.server_identity != null)
                    identities.Add((Guid?)item.server_identity);
            }


            // Returns code 000003 with no database call when no record carries a non-null key.
            if (ids.Count == 0 && identities.Count == 0)
            {
                retWrap.message = "数据对象中未包含主键，删除失败";
                retWrap.returnCode = "000003";
                return retWrap;
            }

            string tableName = "CyvaVel_" + mainCategoryId;
            // Status 0 marks rows as recycled, and 1=1 lets each filter be appended with a leading
            // and; doubling ] keeps it from closing the bracketed table name.
            string sqltemplate = string.Format(" update [{0}] set status =0 where 1=1 ", tableName.Replace("]", "]]"));
            string condition = string.Empty;
            if (ids.Count > 0)
            {
                // The leading 0 keeps the IN list from starting with a comma.
                condition = string.Format(" and ID in (0,{0})", string.Join(",", ids));
            }
            else if (identities.Count > 0)
            {
                // Identity keys are matched only when no integer ID was found, so when both are
                // present the server_identity values are ignored.
                condition = string.Format(" and server_identity in ('00000000-0000-0000-0000-000000000000','{0}')", string.Join("','", identities));
            }

            if(!string.IsNullOrWhiteSpace(condition)){
                DataProvider.ExecuteNonQuery(sqltemplate + condition, db_conn);
            }

            // Success is reported whatever number of rows the update matched.
            retWrap.returnCode = "000000";

            return retWrap;
        }

        public PUSHDATA(object[] args)
            : base(args)
        {

        }
    }
}
