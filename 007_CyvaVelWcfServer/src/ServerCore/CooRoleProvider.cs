using System;
using System.Collections.Specialized;
using System.Web.Security;
using System.Reflection;
using System.ServiceModel;

namespace CyvaVel.WcfServer.ServerCore
{
    /// <summary>
    /// Must derive from SqlRoleProvider, because the private field it overwrites is looked up on
    /// the direct base type.
    /// </summary>
    public class CooRoleProvider : SqlRoleProvider
    {
        /// <summary>
        /// 此类必须继承SqlRoleProvider类
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            // 让系统本身处理数据连接字符串的初始化
            base.Initialize(name, config);
            // 使用反射的方法改变_sqlConnectionString的值
            FieldInfo connectionStringField = this.GetType().BaseType.GetField("_sqlConnectionString", BindingFlags.NonPublic | BindingFlags.Instance);
            // 设置_sqlConnectionString的新值
            string identityName = ServiceSecurityContext.Current.PrimaryIdentity.Name;
            // With no identity name, the connection string from configuration stays in use;
            // otherwise the company id before the colon selects the database. This runs once;
            // BaseService.AspNet_changeDb points each later role lookup at its caller's database.
            if (!String.IsNullOrWhiteSpace(identityName))
            {
                connectionStringField.SetValue(this, SCS.databaseString(Convert.ToInt32(identityName.Substring(0, identityName.IndexOf(':')))));
            }
        }
    }
}
