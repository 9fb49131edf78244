/*
 * Moves uploaded attachments from the file server into one of three target directories, creates
 * company-scoped membership users with roles and a profile, finds a user's own item, and edits a
 * key:value list kept in a user's membership comment. afterFileUpload builds its directories from
 * the "path" configuration and from a JSON config.txt in the site's parent folder. It checks each
 * source and target with IsWithinDirectory before replacing the target file. osPath turns paths
 * built with "\" into the platform's separator before each file system call. The user methods read
 * and write rows by user id through DataProvider and stored procedures.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.SqlClient;
using System;
using System.IO;

using CyvaVel.WcfCommon.DTO;

using System.Text.RegularExpressions;
using MIDALOR.COM.SQLWrap;


using Newtonsoft.Json;
namespace zentevio
{
    /// <summary>
    /// 业务访问数据库操作类
    /// </summary>
	public partial class dataop
	{
        /// <summary>
        /// 能进入这个方法，说明框架已知道附件上传成功,应用可能再做一些查询、修改等操作符
        /// gd为入参的临时存储对象
        /// </summary> 
        public static ReturnWrap afterFileUpload(GETDATA gd)
        {
            ReturnWrap wrap = new ReturnWrap();
            // The "path" configuration must exist, since reading configuration_value on a missing
            // entry throws. Its value must also end in "\": for "c:\inetpub\wwwroot\CooApp\" the
            // two patterns below give "CooApp" and "c:\inetpub\wwwroot\", and without the trailing
            // backslash both give empty strings.
            string vdPath = gd.configurations.FirstOrDefault(x => x.configuration_key == "path").configuration_value;

            string appName = Regex.Match(vdPath, @"[^\\]+(?=\\$)").Value; //CooApp（虚拟目录名，用于web.ico等图标）的上级目录及web.config的名称，如c:/inetpub/wwwroot/CooApp
            string baseParentDirectory = Regex.Match(vdPath, @"^.+\\(?=[^\\]+\\$)").Value;//c:/inetpub/wwwroot
            string rootDirectory = String.Empty;//设计模式上传目录的绝对路径
            string fileServer = gd.configurations.FirstOrDefault(x => x.configuration_key == "fileServer").configuration_value;//ftp路径
            // The whole of config.txt is parsed as JSON, and its webDirectory value replaces
            // rootDirectory. That value needs a trailing separator, because appName is appended to
            // it directly.
            using (StreamReader sr = new StreamReader(osPath(baseParentDirectory + @"config.txt"), Encoding.UTF8))
            {
                rootDirectory = sr.ReadToEnd();
            }
            dynamic mvcConfig = JsonConvert.DeserializeObject(rootDirectory);
            rootDirectory = (string)mvcConfig.webDirectory;
            // With webDirectory "d:\web\", app "CooApp" and company 12, this gives
            // "d:\web\CooApp\web\design\12\".
            string filesDir = rootDirectory + appName + @"\web\design\" + gd.companyId + @"\";//文件存放的路径

            string nodeDir = String.Empty;
            // nodePath is optional. Without it nodeDir stays empty, and pathType 3 moves nothing.
            var nodeLocation = gd.configurations.FirstOrDefault(x => x.configuration_key == "nodePath");
            if (nodeLocation != null)
            {
                nodeDir = nodeLocation.configuration_value;
            }
            int? pathType = 0; //存放附件的位置，1：fileServer 2：webDirectory 3: nodeDirectory
            string relativePath = String.Empty;//设计界面入库的附件相对路径
            List<AttachmentDTO> attachmentList = new List<AttachmentDTO>();
            // With no queryString the attachment list stays empty, so no file moves and the data
            // returned is "[]".
            if (gd.argsDic.ContainsKey("queryString"))
            {
                //使用queryString
                dynamic queryString = JsonConvert.DeserializeObject(gd.argsDic["queryString"].ToString());
                pathType = (int?)queryString.pathType;
                relativePath = (string)queryString.relativePath;
                // The dynamic array is serialized and parsed again to turn it into typed
                // AttachmentDTO objects.
                attachmentList = JsonConvert.DeserializeObject<List<AttachmentDTO>>(JsonConvert.SerializeObject(queryString.attachmentList));
            }
            // A dot is taken to mean the path ends in a file name, so the last backslash segment
            // is dropped: "site\img\logo.png" becomes "site\img". A dotted path with no backslash
            // stays as it is.
            if (relativePath.Contains("."))
            {
                relativePath = Regex.Replace(relativePath, @"\\[^\/\\]+$", "");
            }
            foreach (AttachmentDTO item in attachmentList)
            {
                switch (pathType)
                {
                    //如果是传到文件服务器
                    case 1:
                        // Strips the leading "site" and any backslashes after it, so "site\img"
                        // gives "img" and "site" gives an empty string. A trailing "\" is added
                        // only to a non-empty result, so the file name joins directly.
                        string origRelativePath = Regex.Replace(relativePath, @"^site\\*", "");
                        if (!string.IsNullOrWhiteSpace(origRelativePath))
                            origRelativePath = origRelativePath + @"\";
                        string localFile = filesDir + origRelativePath + item.Filename;//服务器上文件存放的绝对路径
                        // Cuts the URL up to and including the last "/<companyId>/" and turns "/"
                        // into "\". With company 12, ".../files/12/a/b.png" becomes fileServer +
                        // "12\a\b.png".
                        string source = fileServer + gd.companyId + @"\" + Regex.Replace(item.FilePath, @"^.+\/" + gd.companyId + @"\/", "").Replace("/", @"\");
                        // Either path resolving outside its base skips this attachment: break
                        // leaves the switch, and the loop goes on with the next item.
                        if (!IsWithinDirectory(filesDir, localFile) || !IsWithinDirectory(fileServer + gd.companyId + @"\", source))
                            break;
                        // File.Move throws when the target exists, so an existing file is deleted
                        // first and the upload replaces it.
                        if (System.IO.File.Exists(osPath(localFile)))
                        {
                            System.IO.File.Delete(osPath(localFile));
                        }

                        // The source is moved, not copied, so it no longer stays at the file
                        // server location.
                        System.IO.File.Move(osPath(source), osPath(localFile));
                        break;
                    //如果是传到应用程序目录
                    case 2:
                        // Same steps as the file-server case, but with the "webDirectory" prefix
                        // and with the application directory itself as the base.
                        origRelativePath = Regex.Replace(relativePath, @"^webDirectory\\*", "");
                        if (!string.IsNullOrWhiteSpace(origRelativePath))
                            origRelativePath = origRelativePath + @"\";
                        localFile = rootDirectory + appName + @"\" + origRelativePath + item.Filename;//服务器上文件存放的绝对路径
                        source = fileServer + gd.companyId + @"\" + Regex.Replace(item.FilePath, @"^.+\/" + gd.companyId + @"\/", "").Replace("/", @"\");
                        if (!IsWithinDirectory(rootDirectory + appName + @"\", localFile) || !IsWithinDirectory(fileServer + gd.companyId + @"\", source))
                            break;
                        if (System.IO.File.Exists(osPath(localFile)))
                        {
                            System.IO.File.Delete(osPath(localFile));
                        }

                        System.IO.File.Move(osPath(source), osPath(localFile));
                        break;
                    //如果是传到节点目录
                    case 3:
                        if (!string.IsNullOrWhiteSpace(nodeDir))
                        {
                            origRelativePath = Regex.Replace(relativePath, @"^nodeDirectory\\*", "");
                            if (!string.IsNullOrWhiteSpace(origRelativePath))
                                origRelativePath = origRelativePath + @"\";
                            // Replace removes every "src\" in nodeDir, not only a trailing one, so
                            // "d:\app\src\" gives "d:\app\".
                            localFile = nodeDir.Replace(@"src\", "") + origRelativePath + item.Filename;//服务器上文件存放的绝对路径
                            source = fileServer + gd.companyId + @"\" + Regex.Replace(item.FilePath, @"^.+\/" + gd.companyId + @"\/", "").Replace("/", @"\");
                            if (!IsWithinDirectory(nodeDir.Replace(@"src\", ""), localFile) || !IsWithinDirectory(fileServer + gd.companyId + @"\", source))
                                break;
                            if (System.IO.File.Exists(osPath(localFile)))
                            {
                                System.IO.File.Delete(osPath(localFile));
                            }
                            System.IO.File.Move(osPath(source), osPath(localFile));
                        }
                        break;
                }
            }
           
            // The list is returned as received, whether or not each file was moved.
            wrap.data = JsonConvert.SerializeObject(attachmentList);
            wrap.message = "自定格式";
            wrap.returnCode = "000000";
            return wrap;
        }

        /// <summary>
        /// Both paths are resolved to full paths, so ".." segments collapse before the comparison.
        /// An empty base means the current directory, and the comparison ignores case.
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string path)
        {
            string root = Path.GetFullPath(osPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir));
            // The added separator stops a base "d:\design\12" from accepting "d:\design\123\x".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root = root + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(osPath(path));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A path the site-designer jobs build with "\" as the file system spells it (on Mono under Linux with "/").</summary>
        internal static string osPath(string p)
        {
            // On Linux "a\b.txt" becomes "a/b.txt". On Windows the path is unchanged.
            return p.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>A path the file system lists, with "\" as the site-designer jobs' patterns read it.</summary>
        private static string winPath(string p)
        {
            // Inverse of osPath: on Linux "a/b.txt" becomes "a\b.txt".
            return p.Replace(Path.DirectorySeparatorChar, '\\');
        }









        /// <summary>
        /// The username also serves as the display name stored in aspnet_Users.xingming.
        /// </summary>
        public static Guid? createUser(int? companyId, string username, string password, string commaRoles, string default_app_gid, List<CooConfigurationDTO> configs)
        { 
           return  createUser(companyId, username, username, password, commaRoles, default_app_gid, configs);
        }

        public static Guid? createUser(int? companyId, string xingMing, string username, string password, string commaRoles, string default_app_gid, List<CooConfigurationDTO> configs)
        {
  
            Guid userId = Guid.NewGuid();

            string conn = configs.FirstOrDefault(x => x.configuration_key == "db_conn").configuration_value;
            var membershipParams = new List<System.Data.SqlClient.SqlParameter>();
            // Output parameter through which the procedure hands back the new user's id. The later
            // updates and the return value read it.
            var userIdParam = new SqlParameter("@UserId", SqlDbType.UniqueIdentifier, 32, ParameterDirection.Output, true, 0, 0, String.Empty, DataRowVersion.Current, Guid.Empty);
            membershipParams.Add(new SqlParameter("@ApplicationName", "CyvaVel"));
            // Membership names are "companyId:username", so the same username can exist in several
            // companies. A null companyId gives ":username".
            membershipParams.Add(new SqlParameter("@UserName", companyId + ":"+username));
            membershipParams.Add(new SqlParameter("@Password", password));
            membershipParams.Add(new SqlParameter("@PasswordSalt", "PASSWORD_SALT_PLACEHOLDER"));
            membershipParams.Add(new SqlParameter("@Email", String.Empty));
            membershipParams.Add(new SqlParameter("@PasswordQuestion", String.Empty));
            membershipParams.Add(new SqlParameter("@PasswordAnswer", String.Empty));
            membershipParams.Add(new SqlParameter("@IsApproved", SqlDbType.Bit, 1, ParameterDirection.Input, true, 0, 0, String.Empty, DataRowVersion.Current, true));
            membershipParams.Add(new SqlParameter("@CurrentTimeUtc", DateTime.Now));
            membershipParams.Add(new SqlParameter("@CreateDate", DateTime.Now));
            membershipParams.Add(new SqlParameter("@UniqueEmail", SqlDbType.BigInt));
            membershipParams.Add(new SqlParameter("@PasswordFormat", SqlDbType.BigInt));
            membershipParams.Add(userIdParam);
            // Any nonzero return value makes the method return null before any role or profile is
            // written.
            var returnParam = new SqlParameter("@ReturnValue", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue };
            membershipParams.Add(returnParam);
            DataSet ds = DataProvider.ProcedureDataSet("aspnet_Membership_CreateUser", membershipParams.ToArray(), "result", conn);
            // A name already in use (or any other failure) creates no user.
            if (Convert.ToInt32(returnParam.Value) != 0)
                return null;

            // Each role is trimmed and prefixed by ConvertRoleGid: "admin, editor" with company 5
            // gives "5:admin,5:editor". An empty string gives the single name "5:".
            string[] roles = commaRoles.Split(',');

            string roleNames = string.Join(",", roles.Select(r => ConvertRoleGid(companyId,r)));
 
            var roleParams = new List<System.Data.SqlClient.SqlParameter>();
            roleParams.Add(new SqlParameter("@ApplicationName", "CyvaVel"));
            roleParams.Add(new SqlParameter("@UserNames", companyId + ":"+username));
            roleParams.Add(new SqlParameter("@RoleNames", roleNames));
            roleParams.Add(new SqlParameter("@CurrentTimeUtc", DateTime.Now));

            DataProvider.ProcedureDataSet("aspnet_UsersInRoles_AddUsersToRoles", roleParams.ToArray(), "result", conn);

            string default_avatar = "https://center.example/NodeWeb/images/avatar/default.jpg";
            // Three updates in one batch stamp companyId on the user's membership, user and
            // role-link rows. They also store the display name and the profile comment.
            string sql = @"
									update aspnet_Membership set companyId = " + companyId + @",comment=@prop where UserId='" + userIdParam.Value.ToString() + @"'
									update aspnet_Users set companyId = " + companyId + @",xingming=@name where UserId='" + userIdParam.Value.ToString() + @"'
									update aspnet_UsersInRoles set companyId = " + companyId + " where UserId='" + userIdParam.Value.ToString() + @"'		
									 	
								";


            var profileParams = new List<System.Data.SqlClient.SqlParameter>();
            profileParams.Add(new SqlParameter("@name", xingMing));
            profileParams.Add(new SqlParameter("@img", default_avatar));

            // The comment holds three comma parts, avatar, empty and default_app_gid.
            // UpdateUserProperty reads this old format as url, mobile and weappid.
            string profile = default_avatar + ",," + default_app_gid;
            profileParams.Add(new SqlParameter("@prop", profile));

            DataProvider.GetDataSet(sql,conn,profileParams.ToArray());

            return new Guid(userIdParam.Value.ToString());

        }



        /// <summary>
        /// Looks up "db_conn" in the configurations and delegates to the overload that takes a
        /// connection string.
        /// </summary>
        public static ReturnWrap PrivateIndexWrap(int? categoryId, int? userColumnId, Guid? userId, List<CooConfigurationDTO> configs)
        {
            string db_conn = configs.FirstOrDefault(x => x.configuration_key == "db_conn").configuration_value;
            return PrivateIndexWrap(categoryId, userColumnId, userId, db_conn);
        }

        public static ReturnWrap PrivateIndexWrap(int? categoryId, int? userColumnId, Guid? userId, string db_conn)
        {
            ReturnWrap wrap = new ReturnWrap();
            DataTable result = new DataTable();
            result.Columns.Add("itemId", typeof(int));

            // The result is a one-row table holding the ID of the first row whose user column
            // equals userId, or 0 when no row matches.
            int itemId = 0;//全部提交任务的定义为0

            DataRow dr = result.NewRow();

            DataTable dt = DataProvider.GetDataTable(String.Format(@"
		select * from CyvaVel_{0} where c{1} = '{2}'
		", categoryId, userColumnId, userId), db_conn);

            if (dt.Rows.Count > 0)
            {
                itemId = Convert.ToInt32(dt.Rows[0]["ID"]);
            }

            dr[0] = itemId;
            
            result.Rows.Add(dr);
            wrap.data = result;
            wrap.returnCode = "000000";
            wrap.returnType = 0;
            return wrap;

        }

        /// <summary>
        /// childCompanyId is never assigned, so the method always returns an empty string.
        /// </summary>
        public static string UpdateUserProperty(Guid? userId, KeyValuePair<string, string> kv, string db_conn)
        {
            string childCompanyId = String.Empty;

            string key = kv.Key;
            string value = kv.Value;
            // Removes quotes, brackets, braces, colons and semicolons, so key and value cannot
            // break the "key:value;" layout. A value "a:b" becomes "ab".
            key = Regex.Replace(key, "['\"\\[\\{\\}\\]\\:;]", "");
            value = Regex.Replace(value, "['\"\\[\\{\\}\\]\\:;]", "");

            //更新、查询aspnet表爱数数据表aspnet_Membership
            DataTable dt = DataProvider.GetDataTable(String.Format(@"
		select * from aspnet_Membership where UserId = '{0}'
		", userId), db_conn);

            // With no membership row for the user, nothing is written.
            if (dt.Rows.Count > 0)
            { 
                string origComment = dt.Rows[0]["Comment"].ToString();
                if (string.IsNullOrWhiteSpace(origComment))
                {
                    // An empty comment starts the new format with an empty url: key "mobile" with
                    // value "1" gives "url:;mobile:1".
                    origComment = string.Format("url:;{0}:{1}", key, value);
                }
                else
                {
                    if (origComment.Contains(";"))
                    {//新数据存储格式
                        // A semicolon marks the new format. An existing pair is rewritten up to
                        // the next ":" or ";", so "url:;mobile:1" with mobile=2 becomes
                        // "url:;mobile:2". A new key is appended after ";".
                        if (origComment.Contains(key + ":"))//若已经存在同样的key
                        {
                            origComment = Regex.Replace(origComment, @"(" + key + @":[^:;]*)", key + ":" + value);
                        }
                        else
                        {
                            origComment = origComment + ";" + key + ":" + value;
                        }
                    }
                    else
                    {//原始数据格式
                        // In the old format the three comma parts map in order to url, mobile and
                        // weappid. A comment with any other number of parts is written back
                        // unchanged.
                        var origCommentArr = origComment.Split(',');
                        if (origCommentArr.Length == 3)
                        {
                            var commentKeys = new List<string>();
                            commentKeys.Add("url");
                            commentKeys.Add("mobile");
                            commentKeys.Add("weappid");

                            // A known key replaces its own part: "u,,g" with mobile=3 becomes
                            // "url:u;mobile:3;weappid:g".
                            if (commentKeys.Contains(key))
                            {
                                origComment = String.Empty;
                                for (int i = 0; i <= 2; i++)
                                {
                                    if (commentKeys[i] == key)
                                    {
                                        origComment = origComment + key + ":" + value + ";";
                                    }
                                    else
                                    {
                                        origComment = origComment + commentKeys[i] + ":" + origCommentArr[i] + ";";
                                    }
                                }
                                origComment = Regex.Replace(origComment, ";$", "");
                            }
                            else
                            {
                                //轻量应用敏捷开发中的特殊情况
                                origComment = String.Empty;
                                for (int i = 0; i <= 2; i++)
                                {
                                    origComment = origComment + commentKeys[i] + ":" + origCommentArr[i] + ";";
                                }
                                origComment = origComment + key + ":" + value;
                            }
                        }

                    }
                }
                // Single quotes are doubled for the SQL literal. Key and value carry none after
                // the cleaning above, so only quotes already in the comment are affected.
                DataProvider.ExecuteNonQuery(String.Format(@"
		update aspnet_Membership set Comment='{1}' where UserId = '{0}'
		", userId, origComment.Replace("'", "''")), db_conn);
            }
            return childCompanyId;
        }


	} 
}
