using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using MIDALOR.COM.SQLWrap;
using Xunit;
using zentevio;

namespace Backend.Tests
{
    /// <summary>Rules of zentevio (001+008+009) that need no database.</summary>
    public class ZentevioTests
    {
        internal static GETDATA Gd(string conn, int companyId, bool load)
        {
            var configs = new List<CooConfigurationDTO> {
                new CooConfigurationDTO { configuration_key = "db_conn", configuration_value = conn },
                new CooConfigurationDTO { configuration_key = "companyId", configuration_value = companyId.ToString() } };
            return new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", load } } });
        }

        [Fact]
        public void FilterBuildingBindsAContainsConditionAsLike()
        {
            var gd = Gd("", 1, false);
            gd.pats = new List<CooItemPatternDTO>();
            var ps = new List<SqlParameter>();
            int u = 0;
            string order = string.Empty;
            var lsc = new List<SearchCondition> { new SearchCondition(7, "ab", 6, 5, null, 3) };

            var where = gd.filterBuilding(lsc, 3, ref ps, ref u, ref order);

            Assert.Contains("CyvaVel_3.c7 like @_p", where);
            Assert.Contains("CyvaVel_3.status", where);
            Assert.Equal("%ab%", ps.Single().Value);
            Assert.Equal("CyvaVel_3.ID desc", order);
        }
    }

    // Rows as a host hands them over: public types whose keys are properties.
    public class RowKey { public int? ID { get; set; } }
    public class RowIdentity { public Guid? server_identity { get; set; } }

    /// <summary>zentevio's data jobs against the SQL Server stand-in (stubs/sqlserver.sh start).</summary>
    public class ZentevioDbTests
    {
        const string Conn = "Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa";
        static readonly Random Rnd = new Random();

        static int NewCategory()
        {
            int cat = Rnd.Next(100000, 999999);
            DataProvider.ExecuteSql("create table CyvaVel_" + cat + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c1 nvarchar(max), c2 int)", Conn);
            return cat;
        }

        [Fact]
        public void GetRowReadsTheCompanysPatternsAndFiltersTheCategory()
        {
            int cat = NewCategory(), company = Rnd.Next(100000, 999999);
            DataProvider.ExecuteSql("insert into CooItemPattern (companyId, categoryId, pName, pTypeId) values (@c, @cat, 'name', 5), (@c, @cat, 'qty', 2)", Conn,
                new SqlParameter("@c", company), new SqlParameter("@cat", cat));
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity, c1, c2) values (1, newid(), 'red apple', 3), (1, newid(), 'pear', 4), (0, newid(), 'apple pie', 5)", Conn);
            var gd = ZentevioTests.Gd(Conn, company, true);

            var row = gd.GetRow(cat.ToString(), cat, new List<SearchCondition> { new SearchCondition(1, "apple", 6, 5, null, cat) });

            Assert.Equal(new[] { "name", "qty" }, gd.pats.Select(p => p.pName));
            Assert.Equal("red apple", (string)((dynamic)row.row).c1);
            Assert.Equal(3, row.dr["c2"]);
        }

        [Fact]
        public void UpdateCreateItemInsertsANewItem()
        {
            int cat = NewCategory();
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO>();
            gd.viewJoins = new List<CooViewJoinDTO>();
            var item = new ListItemValuePair { categoryId = cat, list = new List<ItemValuePair>() };
            item.PUSH(1, 5, "plum").PUSH(2, 2, 9);

            int id = gd.updateCreateItem(new List<ListItemValuePair> { item }, gd);

            var dt = DataProvider.GetDataTable("select * from CyvaVel_" + cat + " where ID = " + id, Conn);
            Assert.Equal("plum", dt.Rows[0]["c1"]);
            Assert.Equal(9, dt.Rows[0]["c2"]);
            Assert.Equal(1, dt.Rows[0]["status"]);
            Assert.NotEqual(DBNull.Value, dt.Rows[0]["server_identity"]);
        }

        [Fact]
        public void MoveTableToRecycleBinByIdByIdentityAndRefusesNoKey()
        {
            int cat = NewCategory();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            DataProvider.ExecuteSql("insert into CyvaVel_" + cat + " ([status], server_identity) values (1, @a), (1, @b), (1, newid())", Conn,
                new SqlParameter("@a", a), new SqlParameter("@b", b));
            var configs = ZentevioTests.Gd(Conn, 1, false).configurations;
            var pd = new PUSHDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false } } });

            var byId = pd.MoveTableToRecycleBin(new ZENTEVIOTable { mainCategoryId = cat, list = new List<object> { new RowKey { ID = 1 } } });
            var byIdentity = pd.MoveTableToRecycleBin(new ZENTEVIOTable { mainCategoryId = cat, list = new List<object> { new RowIdentity { server_identity = b } } });
            var noKey = pd.MoveTableToRecycleBin(new ZENTEVIOTable { mainCategoryId = cat, list = new List<object> { new object() } });

            Assert.Equal("000000", byId.returnCode);
            Assert.Equal("000000", byIdentity.returnCode);
            Assert.Equal("000003", noKey.returnCode);
            var status = DataProvider.GetDataTable("select ID, [status] from CyvaVel_" + cat + " order by ID", Conn).Rows.Cast<DataRow>().Select(r => r["status"]).ToArray();
            Assert.Equal(new object[] { 0, 0, 1 }, status);
        }
    }
}
