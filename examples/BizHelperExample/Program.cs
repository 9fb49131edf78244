// Plays the host of MIDALOR.COM.BIZHelper (002) and no more: builds the args the host passes,
// puts the company's users and statuses into the cache as the host's writer does, and calls 002's
// jobs, printing what they return. Usage: BizHelperExample.exe [db_conn]
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Alachisoft.NCache.Runtime;
using Alachisoft.NCache.Web.Caching;
using CyvaVel.Core;
using CyvaVel.Distributed.CacheDTO;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.BIZHelper;
using MIDALOR.COM.SQLWrap;
using Newtonsoft.Json;

/// <summary>
/// The jobs run in a fixed order. The cache is filled and closed first, then the cache-only jobs
/// run. The database jobs sit inside a try, so an unreachable server still lets the zentevio
/// examples at the end run.
/// </summary>
class Program
{
    /// <summary>
    /// CompanyId is also the companyid configuration and the companyId on every cached DTO.
    /// CategoryId names the table CyvaVel_901 and is the categoryId of the patterns and search
    /// condition below.
    /// </summary>
    const int CompanyId = 1, CategoryId = 901;

    static void Main(string[] argv)
    {
        // The first argument, when given, replaces the built-in connection string. The result is
        // used as db_conn and for every direct SQL call.
        string dbConn = argv.Length > 0 ? argv[0] : "Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa";
        // The work folder under the system temp path holds the debug log and the temp and
        // attachment folders named in the configurations, so it is created up front.
        string cacheName = "cyvavel_example", work = Path.Combine(Path.GetTempPath(), "bizhelper_example");
        Directory.CreateDirectory(work);
        var configurations = new Dictionary<string, string> {
            { "db_conn", dbConn }, { "cache_name", cacheName }, { "companyid", CompanyId.ToString() },
            { "file_server", "http://127.0.0.1/files/" }, { "debug_log", Path.Combine(work, "debug.log") },
            { "temp_folder", Path.Combine(work, "temp") }, { "att_folder", Path.Combine(work, "att") } }
            .Select(x => new CooConfigurationDTO { configuration_key = x.Key, configuration_value = x.Value }).ToList();

        // The host's cache writer: the company's users and statuses.
        var alice = new cUser { UserName = "alice", UserId = Guid.NewGuid(), PassWord = "secret", XingMing = "Alice" };
        var statuses = new List<CooStatusDTO> { new CooStatusDTO { ID = 1, statusName = "open", companyId = CompanyId }, new CooStatusDTO { ID = 2, statusName = "done", companyId = CompanyId } };
        // The cache is opened under the same name as the cache_name configuration, so the jobs
        // below find these entries.
        var cache = NCache.InitializeCache(cacheName);
        var userDto = new UserCacheDTO { companyId = CompanyId };
        // companyId is set on the DTO first, then the user's fields are copied into it.
        CompareDiff.CopyClassToCacheDTO(alice, userDto);
        // Users are keyed "user_" plus their id and expire an hour after insertion, with no
        // sliding renewal.
        cache.Insert("user_" + alice.UserId, userDto, DateTime.Now.AddHours(1), Cache.NoSlidingExpiration, CacheItemPriority.Normal);
        foreach (var s in statuses)
        {
            var statusDto = new StatusCacheDTO();
            CompareDiff.CopyClassToCacheDTO(s, statusDto);
            // Statuses are keyed "status_" plus their ID, so status 1 becomes the key test_cache
            // asks for below.
            cache.Insert("status_" + s.ID, statusDto, DateTime.Now.AddHours(1), Cache.NoSlidingExpiration, CacheItemPriority.Normal);
        }
        // The handle is released before the jobs run; the inserted entries stay in the named cache
        // until they expire.
        cache.Dispose();

        // A page's rows as the host read them: c3 a user, c4 a status.
        var rows = new DataTable();
        rows.Columns.Add("ID", typeof(int));
        rows.Columns.Add("c3", typeof(Guid));
        rows.Columns.Add("c4", typeof(int));
        // There is one row: ID 1, with c3 holding the seeded user's id and c4 holding status 2,
        // both of which are now in the cache.
        rows.Rows.Add(1, alice.UserId, 2);
        // Only slot 5, the configurations, is filled; the other slots stay null.
        var args = new object[6];
        args[5] = configurations;
        // The map "3:12;4:13" pairs the row's columns 3 and 4 with type ids 12 and 13, the same
        // ids that patterns 3 and 4 carry in the database part.
        Print("coo_object", CacheStatusLookup.coo_object(args, rows, "3:12;4:13"));
        Print("get_status", CacheStatusLookup.get_status(cacheName, CompanyId, new List<int> { 1, 2 }));
        Console.WriteLine("test_cache: " + CacheStatusLookup.test_cache(cacheName, "status_1"));
        Guid g1 = Guid.NewGuid(), g2 = Guid.NewGuid();
        // g1 is the main group of the single group set and g2 its subgroup, so expandGroupIds
        // starts from g1 with one link to follow.
        Console.WriteLine("expandGroupIds: " + CacheStatusLookup.expandGroupIds(g1.ToString(), new List<CooGroupSetDTO> { new CooGroupSetDTO { mainGroup = g1, subGroup = g2 } }));

        // The database part: a category table, one item with an attachment, a paged list of it.
        try
        {
            // Dropping the table first lets each run start from an empty table, so the inserted
            // row gets ID 1.
            DataProvider.ExecuteSql("drop table if exists CyvaVel_" + CategoryId, dbConn);
            DataProvider.ExecuteSql("create table CyvaVel_" + CategoryId + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, ga nchar(4), gb nchar(4), gc nchar(4), g nchar(255), c3 uniqueidentifier, c4 int, c5 nvarchar(max))", dbConn);
            Guid item = Guid.NewGuid(), att = Guid.NewGuid();
            // The item row has status 1, c3 the user, c4 status 2 and c5 the attachment id as
            // text. Its server_identity is what AttachmentMap points to.
            DataProvider.ExecuteSql("insert into CyvaVel_" + CategoryId + " ([status], server_identity, c3, c4, c5) values (1, @item, @user, 2, @att)", dbConn,
                new SqlParameter("@item", item), new SqlParameter("@user", alice.UserId), new SqlParameter("@att", att.ToString()));
            DataProvider.ExecuteSql("insert into Attachment (Filename, FilePath, companyId, att_identity) values ('a.png', '1\\20200101\\a.png', @cid, @att)", dbConn,
                new SqlParameter("@cid", CompanyId), new SqlParameter("@att", att));
            // AttachmentMap ties the attachment to the item within the category and company.
            DataProvider.ExecuteSql("insert into AttachmentMap (categoryId, companyId, att_identity, server_identity) values (@cat, @cid, @att, @item)", dbConn,
                new SqlParameter("@cat", CategoryId), new SqlParameter("@cid", CompanyId), new SqlParameter("@att", att), new SqlParameter("@item", item));
            Print("get_atts", CacheStatusLookup.get_atts(dbConn, CompanyId, new List<Guid> { att }));

            // Patterns 3, 4 and 5 describe columns c3, c4 and c5, with type ids 12, 13 and 10.
            var patterns = new List<CooItemPatternDTO> {
                new CooItemPatternDTO { ID = 3, categoryId = CategoryId, pTypeId = 12, pName = "Owner" },
                new CooItemPatternDTO { ID = 4, categoryId = CategoryId, pTypeId = 13, pName = "State" },
                new CooItemPatternDTO { ID = 5, categoryId = CategoryId, pTypeId = 10, pName = "Pictures" } };
            // The filled positions are 1 search conditions, 3 company id, 4 configurations, 5
            // patterns, 6 page index, 7 page size and 9 view joins; slots 0, 2 and 8 stay null.
            var listArgs = new object[10];
            // The condition targets pattern 4, column c4, with value "2", the status the inserted
            // row holds.
            listArgs[1] = new List<SearchCondition> { new SearchCondition { patternId = 4, pTypeId = 13, operation = 1, val1 = "2", categoryId = CategoryId } };
            listArgs[3] = (int?)CompanyId;
            listArgs[4] = configurations;
            listArgs[5] = patterns;
            listArgs[6] = (int?)1;
            listArgs[7] = (int?)20;
            listArgs[9] = new List<CooViewJoinDTO>();
            var page = CacheStatusLookup.wrap_list(listArgs, "select * from CyvaVel_" + CategoryId);
            Console.WriteLine("wrap_list: " + page.itemCount + " item(s)");
            Print("wrap_list rows", page.listItems);
        }
        catch (Exception e)
        {
            // Any failure in the database part is printed, and the run continues with the zentevio
            // examples.
            Console.WriteLine("database part failed: " + e.Message);
        }
        ZentevioFilesExample.Run(dbConn);
        ZentevioServicesExample.Run(dbConn);
    }

    static void Print(string job, object result)
    {
        // Results are printed as JSON.
        Console.WriteLine(job + ": " + JsonConvert.SerializeObject(result));
    }
}
