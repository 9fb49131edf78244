/*
 * checkItem returns true for every cid, null included, and never writes msg, so callers always see
 * the item as valid.
 */
namespace CyvaVel.WcfCommon
{
  public   static  class CheckData
    {
        /// <summary>
        /// 检查项目的有效性
        /// </summary>
        /// <param name="cid">disk_item ID</param>
        /// <returns></returns>
        public static bool checkItem(object cid,ref string msg) {
            return true;
        }
    }
}
