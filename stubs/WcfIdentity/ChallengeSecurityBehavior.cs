// Stand-in for the part of .NET Framework's WCF security that Mono 6.8 lacks: the
// serviceAuthenticationManager (ChallengeAuthenticationManager), the authorization policy
// (ChallengeAuthorizationPolicy) and ServiceSecurityContext.Current with the caller's identity.
// A service behaviour: with requireCaller, every request to the service's own contracts (not ?wsdl) must carry the Credentials header and is
// checked as ChallengeAuthenticationManager does; ServiceSecurityContext.Current.PrimaryIdentity.Name
// then gives "companyId:user" during that call, and an empty name elsewhere.
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IdentityModel.Policy;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Principal;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using CyvaVel.WcfServer;

namespace WcfIdentity
{
    public class ChallengeSecurityBehavior : IServiceBehavior
    {
        public bool RequireCaller { get; set; }

        public ChallengeSecurityBehavior(bool requireCaller)
        {
            RequireCaller = requireCaller;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            CallerIdentity.Install();
            foreach (ChannelDispatcher cd in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher ed in cd.Endpoints)
                {
                    // Only the service's own contracts: the help page / ?wsdl endpoint is not signed in.
                    if (serviceDescription.Endpoints.Find(new System.Xml.XmlQualifiedName(ed.ContractName, ed.ContractNamespace)) == null) continue;
                    ed.DispatchRuntime.MessageInspectors.Insert(0, new ChallengeInspector(RequireCaller));
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    /// <summary>
    /// Config form: &lt;behaviorExtensions&gt;&lt;add name="challengeSecurity" type="WcfIdentity.ChallengeSecurityElement, WcfIdentity" /&gt;
    /// and in a service behaviour &lt;challengeSecurity requireCaller="true" /&gt;.
    /// </summary>
    public class ChallengeSecurityElement : BehaviorExtensionElement
    {
        [ConfigurationProperty("requireCaller", DefaultValue = false)]
        public bool RequireCaller
        {
            get { return (bool)this["requireCaller"]; }
            set { this["requireCaller"] = value; }
        }

        public override Type BehaviorType
        {
            get { return typeof(ChallengeSecurityBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new ChallengeSecurityBehavior(RequireCaller);
        }
    }

    /// <summary>
    /// Authenticates the request as ChallengeAuthenticationManager.Authenticate does and keeps the
    /// principal with this call's OperationContext.
    /// </summary>
    public class ChallengeInspector : IDispatchMessageInspector
    {
        private readonly bool requireCaller;

        public ChallengeInspector(bool requireCaller)
        {
            this.requireCaller = requireCaller;
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (!requireCaller) return null;
            Credentials credentials = Credentials.FromMessageHeader(request);
            if (!CyvaVel.WcfServer.ServerCore.SCS.ValidateUser(credentials.UserName, credentials.Password))
            {
                throw new FaultException(new AuthenticationException("Incorrect credentials!").Message);
            }
            IPrincipal currentUser = new ChallengePrincipal(new ChallengeIdentity(credentials.UserName));
            request.Properties["Principal"] = currentUser;
            OperationContext.Current.Extensions.Add(new CallerExtension(currentUser));
            // As principalPermissionMode="Custom" with ChallengeAuthorizationPolicy: the call runs
            // as the caller (Roles.GetRolesForUser() and IsInRole read it).
            IPrincipal previous = Thread.CurrentPrincipal;
            Thread.CurrentPrincipal = currentUser;
            return new Tuple<IPrincipal>(previous);
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            var previous = correlationState as Tuple<IPrincipal>;
            if (previous != null) Thread.CurrentPrincipal = previous.Item1;
        }
    }

    public class CallerExtension : IExtension<OperationContext>
    {
        public CallerExtension(IPrincipal principal)
        {
            Principal = principal;
        }

        public IPrincipal Principal { get; private set; }
        public void Attach(OperationContext owner) { }
        public void Detach(OperationContext owner) { }
    }

    /// <summary>
    /// The identity Mono's ServiceSecurityContext.Current answers with: the principal of the call
    /// in progress on this thread (OperationContext.Current is per thread), else an empty name.
    /// </summary>
    public class CallerIdentity : IIdentity
    {
        private static readonly object sync = new object();

        public string Name
        {
            get
            {
                var oc = OperationContext.Current;
                var caller = oc == null ? null : oc.Extensions.Find<CallerExtension>();
                return caller == null ? string.Empty : caller.Principal.Identity.Name;
            }
        }

        public string AuthenticationType { get { return "Challenge"; } }
        public bool IsAuthenticated { get { return Name.Length > 0; } }

        /// <summary>
        /// Mono keeps ServiceSecurityContext.Current in a static field it never assigns; give it one
        /// context whose primary identity is a CallerIdentity. Elsewhere (no such field) nothing changes.
        /// </summary>
        public static void Install()
        {
            FieldInfo current = typeof(ServiceSecurityContext).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo identity = typeof(ServiceSecurityContext).GetField("primary_identity", BindingFlags.NonPublic | BindingFlags.Instance);
            if (current == null || identity == null) return;
            lock (sync)
            {
                if (current.GetValue(null) != null) return;
                var ctx = new ServiceSecurityContext(new ReadOnlyCollection<IAuthorizationPolicy>(new IAuthorizationPolicy[0]));
                identity.SetValue(ctx, new CallerIdentity());
                current.SetValue(null, ctx);
            }
            // CooMembershipProvider and CooRoleProvider pick their database from the caller when
            // they are first initialised; on .NET the field they set exists, on Mono it does not,
            // so they are initialised here, outside any call, and keep the configured database.
            try
            {
                var membership = System.Web.Security.Membership.Provider;
                var roles = System.Web.Security.Roles.Enabled ? System.Web.Security.Roles.Provider : null;
            }
            catch (ConfigurationErrorsException)
            {
            }
            catch (System.Configuration.Provider.ProviderException)
            {
            }
        }
    }
}
