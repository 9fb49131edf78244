/*
 * Caches company, configuration and per-company settings in MemoryCache.Default under string keys
 * such as "users:5". Each list is loaded on its first read and has no time-based expiry; the
 * update… methods remove keys so that the next read reloads them. Tenant queries find their
 * database through databaseString, which maps a company to its registry row's connection string.
 * ValidateUser checks sign-ins against the cached membership rows. The pattern helpers map field
 * patterns to fixed CooItem index columns, and allowedPatterns filters patterns by the column
 * authorisations of the user's roles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.SQLWrap;

namespace CyvaVel.WcfServer.ServerCore
{
    /// <summary>
    /// An item authorisation as the list and group queries read it (from CooItemAuth): a row with a
    /// user pattern admits the items whose user field holds the caller, otherwise the row's role or
    /// group sees every item of the category.
    /// </summary>
    [Serializable]
    public class CompanyItemAuth
    {
        public int ID { get; set; }
        public Guid? groupId { get; set; }
        public Guid? entityId { get; set; }
        public bool? itemSpecial { get; set; }
        public bool? authModify { get; set; }
        public int parentItemAttrid { get; set; }
        public bool isLocal { get; set; }
        public int parentPId { get; set; }
        /// <summary>
        /// Set to 2 for rows built from a user pattern and 1 otherwise; see ListCompanyItemAuth.
        /// </summary>
        public int authType { get; set; }
        public int? guserId { get; set; }
    }

    /// <summary>
    /// Server cache of companies, configuration and per-company settings, kept in-process
    /// (MemoryCache) and refreshed by the update… members.
    /// </summary>
    public static class SCS
    {
        private static readonly MemoryCache cache = MemoryCache.Default;
        private static readonly object sync = new object();

        /// <summary>
        /// Uses double-checked loading. A hit returns without locking. On a miss, the key is read
        /// again inside the lock, so two threads that miss together load it once. Loads run inside
        /// the one lock, so they happen one at a time across all keys; nested Get calls from inside
        /// a load re-enter the lock, which Monitor allows. If load throws, nothing is cached and
        /// the next call tries again.
        /// </summary>
        private static T Get<T>(string key, Func<T> load) where T : class
        {
            var value = cache.Get(key) as T;
            if (value != null) return value;
            lock (sync)
            {
                value = cache.Get(key) as T;
                if (value == null)
                {
                    value = load();
                    // With no expiry, a change in the database shows here only after the matching
                    // update… method removes the key.
                    cache.Set(key, value, ObjectCache.InfiniteAbsoluteExpiration);
                }
                return value;
            }
        }

        private static List<T> Rows<T>(DataTable table) where T : new()
        {
            return table.AsEnumerable().Select(DataRowExt.To<T>).ToList();
        }

        private static List<T> Tenant<T>(int companyId, string table) where T : new()
        {
            // The table name goes into the SQL text as given and only companyId is a parameter;
            // every caller in this class passes a fixed name.
            return Rows<T>(DataProvider.GetDataTable("select * from [dbo].[" + table + "] where companyId=@companyId", databaseString(companyId), new SqlParameter("@companyId", companyId)));
        }

        public static List<CompanyDTO> ListCompany()
        {
            // One entry under "company" holds every company, read from the master database.
            return Get("company", () => Rows<CompanyDTO>(TmpDataProvider.GetDataTable("select * from [dbo].[Company]")));
        }

        public static void updateCompany()
        {
            cache.Remove("company");
        }

        /// <summary>
        /// companyId → its coo row; dbs: database id → its registry row (CooDb).
        /// </summary>
        public static Dictionary<int, configCache> DictionaryConfig(out Dictionary<int, configCacheDb> dbs)
        {
            // ToDictionary throws when two CooDb rows share an ID, and then nothing is cached for
            // "configDb".
            dbs = Get("configDb", () => Rows<configCacheDb>(TmpDataProvider.GetDataTable("select * from [dbo].[CooDb]")).ToDictionary(x => x.ID));
            // When a company has several coo rows, only the first row of its group is kept.
            return Get("config", () => Rows<configCache>(TmpDataProvider.GetDataTable("select * from [dbo].[coo]")).GroupBy(x => x.companyId).ToDictionary(x => x.Key, x => x.First()));
        }

        public static void updateConfig()
        {
            // Both keys are dropped together so the company map and the database registry reload
            // in step.
            cache.Remove("config");
            cache.Remove("configDb");
        }

        /// <summary>
        /// The connection string of the company's tenant database.
        /// </summary>
        public static string databaseString(int companyId)
        {
            Dictionary<int, configCacheDb> dbs;
            var companyConfigs = DictionaryConfig(out dbs);
            // Example: company 5's coo row has dbId 2, so the result is the dbString of CooDb row
            // 2. A company missing from coo, or a dbId missing from CooDb, throws
            // KeyNotFoundException.
            return dbs[companyConfigs[companyId].dbId].dbString;
        }

        /// <summary>
        /// userName is "companyId:user"; the password is compared as it is kept: hashed with the
        /// user's salt (PasswordFormat 1, as CreateUser stores it) or clear.
        /// </summary>
        public static bool ValidateUser(string userName, string password)
        {
            int companyId;
            // "12:admin" yields companyId 12. "admin", ":admin" and "x:admin" all return false,
            // and so do null and empty names.
            if (string.IsNullOrEmpty(userName) || userName.IndexOf(':') <= 0 || !int.TryParse(userName.Substring(0, userName.IndexOf(':')), out companyId))
                return false;
            Dictionary<int, configCacheDb> dbs;
            // An unknown company returns false here, before ListCompanyUsers would reach
            // databaseString and throw.
            if (!DictionaryConfig(out dbs).ContainsKey(companyId)) return false;
            // The stored UserName must equal the whole "companyId:user" string, ignoring case. A
            // null IsApproved counts as approved. With a null password, the stored PassWord must
            // also be null.
            return ListCompanyUsers(companyId).Any(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase) && x.PassWord == (x.PasswordFormat == 1 && password != null ? HashPassword(password, x.PasswordSalt) : password) && x.IsApproved != false);
        }

        /// <summary>
        /// A password as kept with PasswordFormat 1: base64 of SHA256 over the salt's bytes and then
        /// the password's UTF-16 bytes, as the membership provider hashes it (hashAlgorithmType SHA256).
        /// </summary>
        public static string HashPassword(string password, string salt)
        {
            // An ill-formed base64 salt throws FormatException. Example: a 16-byte salt and "abc"
            // (6 UTF-16 bytes) give 22 bytes to hash.
            byte[] saltBytes = Convert.FromBase64String(salt), passwordBytes = Encoding.Unicode.GetBytes(password), all = new byte[saltBytes.Length + passwordBytes.Length];
            Buffer.BlockCopy(saltBytes, 0, all, 0, saltBytes.Length);
            Buffer.BlockCopy(passwordBytes, 0, all, saltBytes.Length, passwordBytes.Length);
            using (var sha256 = SHA256.Create()) return Convert.ToBase64String(sha256.ComputeHash(all));
        }

        /// <summary>A new random salt for HashPassword, in base64.</summary>
        public static string NewSalt()
        {
            // 16 random bytes encode to a 24-character base64 string.
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(salt);
            return Convert.ToBase64String(salt);
        }

        public static List<cUser> ListCompanyUsers(int companyId)
        {
            return Get("users:" + companyId, () =>
            {
                // The batch holds two SELECTs, so the DataSet holds two tables in this order: user
                // rows first, then user-to-role links.
                var tables = DataProvider.GetDataSet(@"select u.UserId, u.UserName, u.xingming as XingMing, m.Password as PassWord, m.PasswordFormat, m.PasswordSalt, m.IsApproved from [dbo].[aspnet_Users] u inner join [dbo].[aspnet_Membership] m on m.UserId=u.UserId where u.companyId=@companyId
                    select ur.UserId, ur.RoleId from [dbo].[aspnet_UsersInRoles] ur inner join [dbo].[aspnet_Users] u on u.UserId=ur.UserId where u.companyId=@companyId", databaseString(companyId), new SqlParameter("@companyId", companyId));
                var users = Rows<cUser>(tables.Tables[0]);
                var roles = tables.Tables[1].AsEnumerable().Select(r => new { userId = (Guid)r["UserId"], roleId = r["RoleId"].ToString() }).ToList();
                foreach (var user in users)
                {
                    // RoleIds joins the role ids with commas and is empty when the user has no
                    // role; allowedPatterns splits it again.
                    user.RoleIds = string.Join(",", roles.Where(x => x.userId == user.UserId).Select(x => x.roleId));
                }
                return users;
            });
        }

        public static void updateCompanyUsers(int companyId)
        {
            cache.Remove("users:" + companyId);
        }

        public static List<CooCacheTimeDTO> ListCacheTime(int companyId)
        {
            // This check returns before any cache or configuration lookup.
            if (companyId <= 0) return new List<CooCacheTimeDTO>();
            return Get("cacheTime:" + companyId, () => Tenant<CooCacheTimeDTO>(companyId, "CooCacheTime"));
        }

        public static void updateCacheTime(int companyId)
        {
            cache.Remove("cacheTime:" + companyId);
        }

        public static List<CooItemPatternDTO> ListCompanyPatterns(int companyId)
        {
            return Get("patterns:" + companyId, () => Tenant<CooItemPatternDTO>(companyId, "CooItemPattern"));
        }

        public static List<CooItemPatternDTO> ListCompanyCategoryPatterns(int companyId, int? categoryId)
        {
            // A null categoryId matches the patterns whose categoryId is null.
            return ListCompanyPatterns(companyId).Where(x => x.categoryId == categoryId).ToList();
        }

        /// <summary>
        /// patternId → the fixed CooItem column that holds it: isSortStatistic is the column's
        /// number within the field type's columns (i0…i9 int, f0…f9 decimal, d0…d9 date, g0…g4 user).
        /// </summary>
        public static Dictionary<int, string> IndexColumnMapping(int companyId)
        {
            var map = new Dictionary<int, string>();
            // A negative isSortStatistic means the pattern has no index column. Example: pattern 7
            // with pTypeId 4 and isSortStatistic 3 maps to "f3".
            foreach (var pattern in ListCompanyPatterns(companyId).Where(x => x.isSortStatistic >= 0))
            {
                string prefix = IndexKind(pattern.pTypeId);
                if (prefix != null) map[pattern.ID] = prefix + pattern.isSortStatistic;
            }
            return map;
        }

        /// <summary>The CooItem index column family of a field type: i, f, d or g; null when it has none.</summary>
        public static string IndexKind(int? pTypeId)
        {
            // Types 2 and 3 share the i family. Any other type returns null, and
            // IndexColumnMapping then leaves the pattern out.
            return pTypeId == 2 || pTypeId == 3 ? "i" : pTypeId == 4 ? "f" : pTypeId == 6 ? "d" : pTypeId == 12 ? "g" : null;
        }

        public static Dictionary<int, string> IndexColumnMapping(int companyId, int? categoryId)
        {
            var ids = ListCompanyCategoryPatterns(companyId, categoryId).Select(x => x.ID).ToList();
            // Keeps only the entries of the company-wide map whose pattern belongs to the
            // category.
            return IndexColumnMapping(companyId).Where(x => ids.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);
        }

        public static List<CompanyItemAuth> ListCompanyItemAuth(int companyId, int categoryId)
        {
            // The key ignores categoryId, so one entry holds every category's rows, each paired
            // with its projection. The category filter runs on each call and builds a new list. A
            // row without userPatternId gets authType 1, and itemSpecial unless isReadable is
            // false. A row with one gets authType 2, with that id copied into parentItemAttrid,
            // parentPId and guserId.
            return Get("itemAuth:" + companyId, () => Rows<CooItemAuthDTO>(DataProvider.GetDataTable("select * from [dbo].[CooItemAuth] where companyId=@companyId", databaseString(companyId), new SqlParameter("@companyId", companyId)))
                .Select(a => new { a, auth = new CompanyItemAuth
                {
                    ID = a.ID,
                    groupId = a.groupId,
                    entityId = a.RoleId,
                    itemSpecial = a.userPatternId == null && a.isReadable != false,
                    authModify = a.userPatternId != null,
                    parentItemAttrid = a.userPatternId ?? 0,
                    isLocal = a.userPatternId != null,
                    parentPId = a.userPatternId ?? 0,
                    authType = a.userPatternId != null ? 2 : 1,
                    guserId = a.userPatternId
                } }).ToList()).Where(x => x.a.categoryId == categoryId).Select(x => x.auth).ToList();
        }

        public static List<CooItemColumnAuthDTO> ListColumnAuth(int companyId)
        {
            return Get("columnAuth:" + companyId, () => Tenant<CooItemColumnAuthDTO>(companyId, "CooItemColumnAuth"));
        }

        /// <summary>
        /// The patterns the user's roles may read (a readable column auth names them).
        /// </summary>
        public static List<CooItemPatternDTO> allowedPatterns(List<CooItemPatternDTO> patterns, int companyId, Guid userId)
        {
            var user = ListCompanyUsers(companyId).FirstOrDefault(x => x.UserId == userId);
            // An unknown user or an empty RoleIds gives no roles and therefore no patterns. A
            // malformed role id makes Guid.Parse throw.
            var roleIds = user == null || string.IsNullOrEmpty(user.RoleIds) ? new List<Guid>() : user.RoleIds.Split(',').Select(Guid.Parse).ToList();
            // Rows without a roleId are ignored; a null isReadable counts as readable.
            var auths = ListColumnAuth(companyId).Where(x => x.roleId.HasValue && roleIds.Contains(x.roleId.Value) && x.isReadable != false).ToList();
            // A pattern is kept when at least one of those authorisations names its ID.
            return patterns.Where(p => auths.Any(a => a.patternId == p.ID)).ToList();
        }

        public static List<CooPageAuthDTO> ListCompanyPageAuth(int companyId)
        {
            return Get("pageAuth:" + companyId, () => Tenant<CooPageAuthDTO>(companyId, "CooPageAuth"));
        }

        public static List<CooPageEventDTO> ListCompanyPageEvent(int companyId)
        {
            return Get("pageEvent:" + companyId, () => Tenant<CooPageEventDTO>(companyId, "CooPageEvent"));
        }

        public static List<CooPageDTO> ListCompanyPage(int companyId)
        {
            return Get("page:" + companyId, () => Tenant<CooPageDTO>(companyId, "CooPage"));
        }

        public static List<CooTagNormalDTO> ListTagNormals(int companyId)
        {
            return Get("tagNormal:" + companyId, () => Tenant<CooTagNormalDTO>(companyId, "CooTagNormal"));
        }

        public static void updateTagNormal(int companyId)
        {
            cache.Remove("tagNormal:" + companyId);
        }

        /// <summary>
        /// Drops the company's cached lists (patterns, permissions, pages, events, tags, view
        /// joins), so the next read loads them again.
        /// </summary>
        public static void updateCompanyLists(int companyId)
        {
            // User lists, cache times, companies and configuration are not removed here; they have
            // their own update methods.
            foreach (var keyPrefix in new[] { "patterns:", "itemAuth:", "columnAuth:", "pageAuth:", "pageEvent:", "page:", "tagNormal:", "viewJoin:" })
                cache.Remove(keyPrefix + companyId);
        }

        public static List<CooViewJoinDTO> ListViewJoins(int companyId)
        {
            // Filled by the same company-filtered query as the other tenant lists and dropped by
            // updateCompanyLists.
            return Get("viewJoin:" + companyId, () => Tenant<CooViewJoinDTO>(companyId, "CooViewJoin"));
        }
    }
}
