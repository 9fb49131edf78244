/*
 * Counts the CooItems in one category that belong to the service's companyId, by running a LINQ
 * query over ctx.
 */
using System.Linq;

namespace CyvaVel.WcfServer {
    public partial class CooItemService : BaseService, CyvaVel.WcfCommon.ICooItemService
	{
        public int ListCount(int categoryId)
        {
            // Both filters must match, so items in this category from other companies are not
            // counted, and no match returns 0.
            return (from x in ctx.CooItems where x.categoryId == categoryId && x.companyId == companyId select x).Count();
        }

    }
}
