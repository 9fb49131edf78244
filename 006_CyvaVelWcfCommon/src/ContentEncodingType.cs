using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Web.Security;
namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// Text is zero and is the default for an unset value.
    /// </summary>
    public enum ContentEncodingType
    {
        Text,
        Binary
    }
}
