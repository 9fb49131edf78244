/*
 * Loads every per-company list the service caches for the caller's company, so later requests read
 * memory instead of the tenant database. Each SCS call queries its table only when the cache has
 * no entry for it.
 */
using CyvaVel.WcfCommon;
using CyvaVel.WcfServer.ServerCore;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {
        /// <summary>
        /// Loads the caller's company settings into the server cache.
        /// </summary>
        public void startCache()
        {
            SCS.ListCompanyUsers(companyId);
            SCS.ListCompanyPatterns(companyId);
            SCS.ListCompanyPage(companyId);
            SCS.ListCompanyPageAuth(companyId);
            SCS.ListCompanyPageEvent(companyId);
            SCS.ListColumnAuth(companyId);
            SCS.ListTagNormals(companyId);
            SCS.ListViewJoins(companyId);
            // A companyId of zero or less makes this call return an empty list without reading or
            // filling the cache.
            SCS.ListCacheTime(companyId);
        }
    }
}
