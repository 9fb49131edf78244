using CyvaVel.Core;
using CyvaVel.WcfCommon;
using System.Runtime.Caching;

namespace CyvaVel.WcfServer
{
    public partial class CooItemService : BaseService, ICooItemService
    {
        public void startCache()
        {
        }
    }
}
