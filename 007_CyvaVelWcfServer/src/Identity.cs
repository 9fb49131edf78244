/*
 * Carries sign-in data in a SOAP header and represents the signed-in caller. Credentials is read
 * from and written to the request headers. ChallengeIdentity counts as authenticated whenever it
 * has a non-empty name. ChallengePrincipal answers role checks through the ASP.NET role provider
 * for that name.
 */
using System.Runtime.Serialization;
using System.Security.Principal;
using System.ServiceModel.Channels;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// The sign-in header: &lt;Credentials xmlns="http://cyvavel.com/identity"&gt; with Password and
    /// UserName ("companyId:user") elements, added to each request's SOAP headers.
    /// </summary>
    [DataContract(Name = HeaderName, Namespace = HeaderNamespace)]
    public class Credentials
    {
        public const string HeaderName = "Credentials";
        public const string HeaderNamespace = "http://cyvavel.com/identity";

        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// The request's credentials header; empty credentials when there is none.
        /// </summary>
        public static Credentials FromMessageHeader(Message message)
        {
            int index = message.Headers.FindHeader(HeaderName, HeaderNamespace);
            // FindHeader returns a negative index when the header is absent. Callers then get an
            // object whose UserName and Password are null, never a null Credentials.
            return index < 0 ? new Credentials() : message.Headers.GetHeader<Credentials>(index);
        }

        public MessageHeader ToMessageHeader()
        {
            return MessageHeader.CreateHeader(HeaderName, HeaderNamespace, this);
        }
    }

    public class ChallengeIdentity : IIdentity
    {
        public ChallengeIdentity(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string AuthenticationType { get { return "Challenge"; } }
        /// <summary>
        /// Only the presence of a name is checked here; no password is involved, so a name should
        /// be given only once the credentials have passed validation.
        /// </summary>
        public bool IsAuthenticated { get { return !string.IsNullOrEmpty(Name); } }
    }

    public class ChallengePrincipal : IPrincipal
    {
        public ChallengePrincipal(IIdentity identity)
        {
            Identity = identity;
        }

        public IIdentity Identity { get; private set; }

        public bool IsInRole(string role)
        {
            return System.Web.Security.Roles.IsUserInRole(Identity.Name, role);
        }
    }
}
