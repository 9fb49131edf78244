/*
 * Builds a nested boolean expression from a flat list of search conditions, and looks up rows and
 * server identities by ID in tables named CyvaVel_ plus a category number. Each findex encodes its
 * place in a tree as two-digit pairs: top-level entries are below 100, and children of key k are
 * k*100 plus a branch number. build_conditions first writes one placeholder per top-level
 * condition, then recurses down the tree, splicing each level's children into their parent's
 * placeholder. The identity helpers query server_identity only when the ID is positive and no
 * non-empty identity is held, using the db_conn setting of the passed GETDATA.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using System.Data;
using MIDALOR.COM.SQLWrap;

namespace zentevio
{
    public partial class GETDATA : ZENTEVIOBase
    {
        private string build_conditions(string where, List<SearchCondition> listSC,int level,int key,int max_level)
        {

            List<int> branches = new List<int>();
            string recursive_where = String.Empty;
            foreach (var sc in listSC)
            {
                if (level == 0)
                {
                    if (sc.findex < 100)
                    {
                        branches.Add(sc.findex);
                    }
                }
                else
                {
                    // A child of key has two or three more digits than key, and the digits just
                    // before its last two must spell key. For example, key 5 and findex 503 give
                    // branch 503 % 500 = 3.
                    if (sc.findex.ToString().Length - (key.ToString().Length + 2) >= 0
                        && sc.findex.ToString().Length - key.ToString().Length - 2 < 2)
                    {
                        if (sc.findex.ToString().Substring(sc.findex.ToString().Length - key.ToString().Length - 2, key.ToString().Length) == key.ToString())
                        {
                            int branch = sc.findex % (key*100);
                            branches.Add(branch);
                        }
                    }
                }
            }

            branches = branches.Distinct().OrderBy(x=>x).ToList();
            foreach (int branch in branches)
            {
                SearchCondition condition = null;

                if (level == 0)
                {
                    condition = listSC.FirstOrDefault(x => x.findex == branch);
                }
                else
                {
                    // Deeper levels rebuild the full findex, so key 1 with branch 2 looks up
                    // findex 102.
                    condition = listSC.FirstOrDefault(x => x.findex == (key * 100 + branch));
                }

                if (condition != null)
                {
                    // An operation above 9 joins with or, otherwise with and. For example, findex
                    // 102 with operation 10 adds " or  ( 102 = 102 ) ".
                    recursive_where += (condition.operation > 9 ? " or " : " and ") + " ( " + condition.findex + " = " + condition.findex + " ) ";
                }
              
            }

            // Level 0 drops the leading connective. Deeper levels replace the parent's
            // placeholder, turning ( 1 = 1 ) into ( 1 = 1  or  ( 102 = 102 ) ), so the parent must
            // already be in where.
            if (level == 0)
            {
                where = Regex.Replace(recursive_where, @"^\s*?(or|and)\s*?", "");
            }
            else
            {
                where = Regex.Replace(where, @" \(\s*?" + key + @"\s*?\=\s*?" + key + @"\s*?\)", "( " + key + " = " + key + " " + recursive_where + ")");
            }

            if (level == max_level)
                return where;

            // Children are visited in ascending branch order. At level 0 the branch is already a
            // full key.
            foreach (var branch in branches)
            {
                var childKey = level == 0 ? branch : key*100 + branch;
                where = build_conditions(where, listSC, level + 1, childKey, max_level);
            }

            return where;
        }
        protected ListItemValuePair wrapItem(ListItemValuePair item, GETDATA gd)
        {
            if (item.itemId >0 && 
                (!item.server_identity.HasValue || item.server_identity.Value == Guid.Empty))
            {
                // Writes the found identity back into item and returns that same object.
                var dt = DataProvider.GetDataTable("select server_identity from CyvaVel_"+item.categoryId+" where ID = " + item.itemId, gd.getConfig("db_conn"));
                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                {
                    item.server_identity = new Guid(dt.Rows[0][0].ToString());
                }
            }

            return item;
        }
        protected IdWrap wrapId(IdWrap idw,int categoryId, GETDATA gd)
        {
            if (idw.ID > 0 && idw.SERVER_IDENTITY == Guid.Empty)
            {
                var dt = DataProvider.GetDataTable("select server_identity from CyvaVel_" + categoryId + " where ID = " + idw.ID, gd.getConfig("db_conn"));
                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                {
                    idw.SERVER_IDENTITY = new Guid(dt.Rows[0][0].ToString());
                }
            }

            return idw;
        }
        /// <summary>
        /// Unlike wrapItem, leaves item unchanged and returns the held or looked-up identity, which
        /// may be null.
        /// </summary>
        public Guid? wrapItemIdentity(ListItemValuePair item, GETDATA gd)
        {
            Guid? result = item.server_identity;

            if (item.itemId > 0 &&
                (!item.server_identity.HasValue || item.server_identity.Value == Guid.Empty))
            {
                var dt = DataProvider.GetDataTable("select server_identity from CyvaVel_" + item.categoryId + " where ID = " + item.itemId, gd.getConfig("db_conn"));
                if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                {
                    result = new Guid(dt.Rows[0][0].ToString());
                }
            }

            return result;
        }
        protected DataTable getRow(int? categoryId, int? itemId, GETDATA gd)
        {
            // Returns every column, or an empty table when no row has that ID.
            return DataProvider.GetDataTable("select * from CyvaVel_" + categoryId + " where ID = " + itemId, gd.getConfig("db_conn"));
        }
    }
}
