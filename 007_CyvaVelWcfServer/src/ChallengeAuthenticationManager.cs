/*
 * Authenticates each incoming WCF message from credentials in its header using SCS.ValidateUser,
 * then stores a ChallengePrincipal for that user name in the message's "Principal" property.
 * ChallengeAuthorizationPolicy later copies that principal and its identity into the evaluation
 * context, where the service security context picks up the caller's identity.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.IdentityModel.Policy;
using System.Collections.ObjectModel;
using System.Security.Authentication;
using System.Security.Principal;

namespace CyvaVel.WcfServer
{
    public class ChallengeAuthenticationManager:
      System.ServiceModel.ServiceAuthenticationManager
    {
        /// <summary>
        /// Bad credentials throw an AuthenticationException, which rejects the message before any
        /// operation runs; the incoming policies are returned unchanged.
        /// </summary>
        public override ReadOnlyCollection<IAuthorizationPolicy>
            Authenticate(ReadOnlyCollection<IAuthorizationPolicy> authPolicy,
            Uri listenUri, ref Message message)
        {

            Credentials credentials = Credentials.FromMessageHeader(message);

            CheckCredentials(credentials);

            IPrincipal currentUser =
               new ChallengePrincipal(new ChallengeIdentity(credentials.UserName));

            // Evaluate reads this principal back from the incoming message properties under the
            // same "Principal" key.
            message.Properties["Principal"] = currentUser;

            return authPolicy;
        }
        public void CheckCredentials(Credentials credentials)
        {
            if (!ServerCore.SCS.ValidateUser(credentials.UserName, credentials.Password))
            {
                throw new AuthenticationException("Incorrect credentials!");
            }
        }
    }

    public class ChallengeAuthorizationPolicy : IAuthorizationPolicy
    {
        private Guid id = Guid.NewGuid();
        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            IPrincipal currentUser =
            System.ServiceModel.OperationContext.Current.IncomingMessageProperties["Principal"]
            as IPrincipal;
           
            evaluationContext.Properties["Principal"] = currentUser;
            // A single-item "Identities" list is the form that GetClientIdentity below reads back.
            evaluationContext.Properties["Identities"] = new List<IIdentity>(){ 
                 currentUser.Identity };
            
            return false; 
        }

        /// <summary>
        /// Throws when "Identities" is missing, is not an IList of IIdentity, or is empty;
        /// otherwise it returns the first identity.
        /// </summary>
        private IIdentity GetClientIdentity(EvaluationContext evaluationContext)
        {
            object property;

            if (!evaluationContext.Properties.TryGetValue("Identities", out property))
            {
                throw new Exception("No Identity found!");
            }

            IList<IIdentity> identities = property as IList<IIdentity>;
            if (identities == null || identities.Count <= 0)
            {
                throw new Exception("No Identity found!");
            }

            return identities[0];
        }

        /// <summary>
        /// Claims from this policy are issued by the system claim set.
        /// </summary>
        public System.IdentityModel.Claims.ClaimSet Issuer
        {
            get { return System.IdentityModel.Claims.ClaimSet.System; }
        }

        /// <summary>
        /// The ID is a GUID fixed when the policy instance is created.
        /// </summary>
        public string Id
        {
            get { return id.ToString(); }
        }
    }
}
