/*
 * WCF service contract for accounts: creating users, logging in, checking names, changing
 * passwords, and reading a user or a company. CreateUser returns a message and Login returns a
 * company id through out parameters, which WCF sends back in the reply alongside the bool result.
 */
using System.ServiceModel;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfCommon
{
    [ServiceContract]
    public interface IAccountService
    {
        [OperationContract]
        bool CreateUser(string UserName, string Password, string Email, out string msg, string companyName);
        [OperationContract]
        bool Login(string username, string password, string company, out int companyId);
        [OperationContract]
        bool CheckUserName(string UserName);
        [OperationContract]
        string ChangePassword(string UserName, string OldPassword, string NewPassword);
        [OperationContract]
        System.Web.Security.MembershipUser GetUser(string UserName);
        [OperationContract]
        CompanyDTO GetCurrentCompany(string companyName);      
    }
}
