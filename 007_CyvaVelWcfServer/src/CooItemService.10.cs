using CyvaVel.WcfCommon;

namespace CyvaVel.WcfServer
{

    public partial class CooItemService : BaseService, ICooItemService
    {
    }
}
