/*
 * Drives the site-designer file jobs and the Excel import and export jobs against real folders and
 * workbooks in fresh temp directories, and against the shared local database for the Excel name
 * lookups. Gd packs the configuration entries and a JSON query into a GETDATA request. Each job
 * returns a result whose data or returnCode the tests check before reading the files back. Several
 * file tests send a path that climbs out of its folder with .. and check that nothing is written
 * or read there. The Excel tests create their own users, statuses and per-category tables with
 * random names or ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using Xunit;
using zentevio;

namespace Backend.Tests
{
    /// <summary>
    /// zentevio's site-designer jobs on folders the test makes: path = &lt;root&gt;\www\CooApp\ (config.txt in
    /// &lt;root&gt;\www\ names webDirectory &lt;root&gt;\web\), the company's design folder
    /// &lt;root&gt;\web\CooApp\web\design\1\, nodePath &lt;root&gt;\node\src\, serverPath &lt;root&gt;\server\, fileServer &lt;root&gt;\files\.
    /// </summary>
    public class ZentevioFilesTests
    {
        /// <summary>
        /// A new folder for each test, since xUnit builds a new class instance per test; it only
        /// comes into being as files are put into it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "zf" + Guid.NewGuid().ToString("N"));

        // The jobs build Windows paths; the test gives its folders in that form.
        string W(string rel) { return (root + "\\" + rel).Replace('/', '\\'); }
        /// <summary>
        /// F turns the same relative path into a local path with this platform's separator, so the
        /// test can read and write it.
        /// </summary>
        string F(string rel) { return Path.Combine(root, rel.Replace('\\', Path.DirectorySeparatorChar)); }
        void Put(string rel, string text) { Directory.CreateDirectory(Path.GetDirectoryName(F(rel))); File.WriteAllText(F(rel), text); }

        GETDATA Gd(object queryString)
        {
            // config.txt is rewritten on every call with webDirectory <root>\web\, so each request
            // sees the same layout.
            Put(@"www\config.txt", JsonConvert.SerializeObject(new { webDirectory = W(@"web\") }));
            Directory.CreateDirectory(F(@"web\CooApp\web\design\1"));
            Directory.CreateDirectory(F(@"web\CooApp\web\icons"));
            Directory.CreateDirectory(F(@"node\src"));
            var configs = new List<CooConfigurationDTO> {
                new CooConfigurationDTO { configuration_key = "companyId", configuration_value = "1" },
                new CooConfigurationDTO { configuration_key = "path", configuration_value = W(@"www\CooApp\") },
                new CooConfigurationDTO { configuration_key = "nodePath", configuration_value = W(@"node\src\") },
                new CooConfigurationDTO { configuration_key = "serverPath", configuration_value = W(@"server\") },
                new CooConfigurationDTO { configuration_key = "fileServer", configuration_value = W(@"files\") } };
            // companyId 1 and the four folder roots are the values the jobs resolve their paths
            // against.
            var args = new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false } };
            // A string query is passed as it is and any other object is serialized to JSON first;
            // null leaves out the queryString entry.
            if (queryString != null) args["queryString"] = queryString as string ?? JsonConvert.SerializeObject(queryString);
            return new GETDATA(new object[] { args });
        }

        [Fact]
        public void SavefileWritesInTheSiteBumpsTheIndexVersionAndRefusesAPathOutside()
        {
            // The index page starts at version 3 on its script link, so the change to 8 shows.
            Put(@"web\CooApp\web\index.html", "<script src=\"a.js?3\"></script>");

            // site\ resolves to <root>\web\CooApp\web\design\1\, and the version 8 inside the
            // saved text becomes the new ?8 on the index page's script link.
            var ok = dataop.savefile(Gd(new { path = @"site\cooconfig.js", pathType = 1, data = "var c = { version: 8 };" }));
            // From design\1, four .. steps climb to design, CooApp\web, CooApp and then
            // <root>\web, so this path would write <root>\web\evil.js; the job must return null
            // data and write nothing.
            var outside = dataop.savefile(Gd(new { path = "site/../../../../evil.js", pathType = 1, data = "x" }));

            Assert.Contains("000000", (string)ok.data);
            Assert.Equal("var c = { version: 8 };", File.ReadAllText(F(@"web\CooApp\web\design\1\cooconfig.js")));
            Assert.Equal("<script src=\"a.js?8\"></script>", File.ReadAllText(F(@"web\CooApp\web\index.html")));
            Assert.Null(outside.data);
            Assert.False(File.Exists(F(@"web\evil.js")));
        }

        [Fact]
        public void FileinfoReadsANodeFileAndNothingOutsideItsFolder()
        {
            Put(@"node\src\app.js", "run()");
            Put(@"secret.txt", "key");

            // With pathType 3, nodeDirectory\src\ resolves to <root>\node\src\, and the content
            // comes back as JSON under filecontent.
            var ok = dataop.fileinfo(Gd(new { path = @"nodeDirectory\src\app.js", pathType = 3 }));
            // Two .. steps from node\src reach <root>, where secret.txt sits; the job answers with
            // an empty filecontent, not null data.
            var outside = dataop.fileinfo(Gd(new { path = @"nodeDirectory\src\../../secret.txt", pathType = 3 }));

            Assert.Equal("{\"filecontent\":\"run()\"}", ok.data);
            Assert.Equal("{\"filecontent\":\"\"}", outside.data);
        }

        [Fact]
        public void CreatefileMakesAFileAndAFolderAndRefusesOneOutside()
        {
            var file = dataop.createfile(Gd(new { path = "site", pathType = 1, name = "new.html" }));
            // Creating the same file a second time returns 000003 instead of 000000.
            var again = dataop.createfile(Gd(new { path = "site", pathType = 1, name = "new.html" }));
            // The name css comes out as a folder, while new.html came out as a file.
            var folder = dataop.createfile(Gd(new { path = "site", pathType = 1, name = "css" }));
            // This is the same four-step climb as in the save test and would land at
            // <root>\web\out.
            var outside = dataop.createfile(Gd(new { path = "site", pathType = 1, name = "../../../../out" }));

            Assert.True(File.Exists(F(@"web\CooApp\web\design\1\new.html")));
            Assert.True(Directory.Exists(F(@"web\CooApp\web\design\1\css")));
            Assert.Contains("000000", (string)file.data);
            Assert.Contains("000003", (string)again.data);
            Assert.Contains("000000", (string)folder.data);
            Assert.Null(outside.data);
            Assert.False(Directory.Exists(F(@"web\out")));
        }

        [Fact]
        public void MyfilesListsTheSiteIconsAndNodeFiles()
        {
            Put(@"web\CooApp\web\design\1\css\a.css", "");
            Put(@"web\CooApp\web\icons\i.png", "");
            Put(@"node\src\pages\p.js", "");

            // pathType 0 with a page size of 100 returns every entry on one page; each entry has a
            // name, a path and a key2.
            var list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>((string)dataop.myfiles(Gd(new { pageIndex = 1, pageSize = 100, pathType = 0 })).data);

            var a = list.Single(x => (string)x["name"] == "a.css");
            // Site files are listed under the site\ prefix, with key2 made from site and the first
            // folder below it; the css folder itself carries the same key2.
            Assert.Equal(@"site\css\a.css", a["path"]);
            Assert.Equal("site.css", a["key2"]);
            Assert.Contains(list, x => (string)x["path"] == @"site\css" && (string)x["key2"] == "site.css");
            // Icon files are listed under webDirectory\web\, and node files under a path ending in
            // src\.
            Assert.Contains(list, x => (string)x["path"] == @"webDirectory\web\icons\i.png");
            Assert.Contains(list, x => ((string)x["path"]).EndsWith(@"src\pages\p.js"));
        }

        [Fact]
        public void ParseTemplatePutsTheTemplateIntoItsMarkedPlaceInEveryPage()
        {
            Put(@"web\CooApp\web\design\1\head.html", "<b>hi</b>");
            // The text between two <!--head.html--> markers is replaced by head.html's content,
            // and the markers are rewritten with spaces inside them.
            Put(@"web\CooApp\web\design\1\page.html", "<!--head.html-->old<!--head.html--><p/>");
            // A page in CooApp, outside the design folder, must be rewritten as well.
            Put(@"web\CooApp\index.html", "<!--head.html--><!--head.html-->");

            // With no queryString, the job works from the configured folders alone.
            var rw = dataop.parseTemplate(Gd(null));

            Assert.Equal("000000", rw.returnCode);
            Assert.Equal("<!-- head.html --><b>hi</b><!-- head.html --><p/>", File.ReadAllText(F(@"web\CooApp\web\design\1\page.html")));
            Assert.Equal("<!-- head.html --><b>hi</b><!-- head.html -->", File.ReadAllText(F(@"web\CooApp\index.html")));
        }

        [Fact]
        public void SaveConfigSetsTheConfigObjectAndTheIndexVersion()
        {
            // serverPath points at <root>\server\, so the config script and the index page are in
            // its web folder.
            Put(@"server\web\cooConfig.js", "var cfg = { \"configObj\": { \"title\": \"a\", \"version\": \"1\", \"ui\": { \"dark\": false } } };");
            Put(@"server\web\index.html", "<link href=\"s.css?1\">");

            // Each query key sets the configObj property of that name at any depth (dark sits
            // inside ui), the string "true" becomes a JSON boolean, and version 5 replaces ?1 on
            // the index page's link.
            dataop.saveConfig(Gd(new { title = "shop", version = "5", dark = "true" }));

            var js = File.ReadAllText(F(@"server\web\cooConfig.js"));
            // Reads from just after the 13-character marker "configObj": with its trailing space.
            var cfg = JsonConvert.DeserializeObject<dynamic>(js.Substring(js.IndexOf("\"configObj\": ") + 13).TrimEnd(';', ' ', '}') + "}");
            Assert.Equal("shop", (string)cfg.title);
            Assert.Equal("5", (string)cfg.version);
            Assert.True((bool)cfg.ui.dark);
            Assert.Equal("<link href=\"s.css?5\">", File.ReadAllText(F(@"server\web\index.html")));
        }

        [Fact]
        public void SaveConfigKeepsTextHoldingTrueOrFalseAndTakesLongNumbers()
        {
            Put(@"server\web\cooConfig.js", "var cfg = { \"configObj\": { \"title\": \"a\", \"size\": 1, \"ui\": { \"hint\": \"b\", \"limit\": 2 } } };");

            // Only a whole "true" or "false" becomes a boolean, so text that merely contains those
            // words stays text; 12345678901 is above int's 2,147,483,647 and must still arrive as
            // a number.
            dataop.saveConfig(Gd(new { title = "it is true", size = "12345678901", hint = "a false alarm", limit = "98765432100" }));

            var js = File.ReadAllText(F(@"server\web\cooConfig.js"));
            var cfg = JsonConvert.DeserializeObject<dynamic>(js.Substring(js.IndexOf("\"configObj\": ") + 13).TrimEnd(';', ' ', '}') + "}");
            Assert.Equal("it is true", (string)cfg.title);
            Assert.Equal(12345678901L, (long)cfg.size);
            Assert.Equal("a false alarm", (string)cfg.ui.hint);
            Assert.Equal(98765432100L, (long)cfg.ui.limit);
        }

        [Fact]
        public void FilesMtimeComparesNodeFilesAndSkipsOnesOutside()
        {
            Put(@"node\src\a.js", "");
            Put(@"secret.txt", "");
            var t = File.GetLastWriteTime(F(@"node\src\a.js"));
            // Each id has a leading x\ segment before nodeDirectory, and the first mtime given is
            // 30 seconds after the file's write time.
            var q = new[] { new { id = @"x\nodeDirectory\src\a.js", isDirectory = false, mtime = t.AddSeconds(30) },
                new { id = @"x\nodeDirectory\src/../../secret.txt", isDirectory = false, mtime = t } };

            var list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>((string)dataop.filesMtime(Gd(q)).data);

            // The 30-second gap comes back as ts 30 for the node file, and the id that climbs out
            // to <root>\secret.txt gets no ts at all.
            Assert.Equal(30L, list[0]["ts"]);
            Assert.False(list[1].ContainsKey("ts"));
        }

        [Fact]
        public void AfterFileUploadMovesTheUploadIntoTheWebFolderButNotOutside()
        {
            Put(@"files\1\up\a.png", "png");
            Put(@"files\1\up\b.png", "png");
            // pathType 2 with webDirectory\web resolves to <root>\web\CooApp\web\, where a.png
            // must end up.
            var q = new { pathType = 2, relativePath = @"webDirectory\web",
                attachmentList = new[] { new AttachmentDTO { Filename = "a.png", FilePath = "http://files/1/up/a.png" },
                    new AttachmentDTO { Filename = "../../../../b.png", FilePath = "http://files/1/up/b.png" } } };

            // a.png is moved, so its source disappears, while b.png's climbing name leaves it
            // where it was, and the call still returns 000000.
            var rw = dataop.afterFileUpload(Gd(q));

            Assert.Equal("000000", rw.returnCode);
            Assert.Equal("png", File.ReadAllText(F(@"web\CooApp\web\a.png")));
            Assert.False(File.Exists(F(@"files\1\up\a.png")));
            Assert.True(File.Exists(F(@"files\1\up\b.png")));
        }
    }
}

namespace Backend.Tests
{
    /// <summary>zentevio's Excel jobs: workbooks the test writes, names resolved against the SQL Server stand-in.</summary>
    public class ZentevioExcelTests
    {
        /// <summary>
        /// The connection to the local database that the Excel tests write users, statuses and
        /// tables into.
        /// </summary>
        const string Conn = "Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa";
        /// <summary>
        /// Created as soon as the instance is built, so each test starts with an empty folder of
        /// its own.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zx" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void ExportDataSet2IsReadBackByDataSetFromExcelWithOrWithoutAHeader()
        {
            var t = new DataTable("list");
            t.Columns.Add("name");
            t.Columns.Add("qty");
            t.Rows.Add("fig", "3");
            var ds = new DataSet();
            ds.Tables.Add(t);
            var file = Path.Combine(dir, "out.xlsx");

            // Exports one table with one colour entry and one pattern for the qty column, then
            // reads the workbook back both ways.
            dataop.ExportDataSet2(ds, file, new List<string> { "FFEEEEEE" }, new List<CooItemPatternDTO> { new CooItemPatternDTO { alias = "qty [pcs]", pTypeId = 4 } });

            // The one-argument read turns the first row into column names, while passing false
            // keeps that row as data, so the plain read has 2 rows.
            var withHeader = dataop.dataSetFromExcel(file).Tables[0];
            var plain = dataop.dataSetFromExcel(file, false).Tables[0];
            Assert.Equal(new[] { "name", "qty" }, withHeader.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("fig", withHeader.Rows[0]["name"]);
            Assert.Equal(3.0, Convert.ToDouble(withHeader.Rows[0]["qty"]));
            Assert.Equal(2, plain.Rows.Count);
            Assert.Equal("name", plain.Rows[0][0]);
        }

        [Fact]
        public void ClearEmptyDataTableRowDropsRowsWithOnlyBlanks()
        {
            var t = new DataTable();
            t.Columns.Add("a");
            t.Columns.Add("b");
            t.Rows.Add("x", null);
            // A row whose cells are all blank, whitespace-only included, is removed; a row with at
            // least one real value stays.
            t.Rows.Add(" ", "");
            t.Rows.Add(null, "y");

            dataop.ClearEmptyDataTableRow(t);

            // The remaining a values are "x" from the first row and "" from the third row, whose
            // null cell holds DBNull.
            Assert.Equal(new[] { "x", "" }, t.Rows.Cast<DataRow>().Select(r => r["a"].ToString()));
        }

        [Fact]
        public void DataTable2ListItemTurnsUserAndStatusNamesIntoIds()
        {
            Guid user = Guid.NewGuid();
            string name = "ann" + Guid.NewGuid().ToString("N").Substring(0, 8), status = "st" + Guid.NewGuid().ToString("N").Substring(0, 8);
            MIDALOR.COM.SQLWrap.DataProvider.ExecuteSql("insert into aspnet_Users (ApplicationId, UserId, UserName, LoweredUserName, IsAnonymous, LastActivityDate, XingMing) values (@a, @u, @n, @n, 0, getdate(), @n)", Conn,
                new System.Data.SqlClient.SqlParameter("@a", Guid.NewGuid()), new System.Data.SqlClient.SqlParameter("@u", user), new System.Data.SqlClient.SqlParameter("@n", name));
            // SCOPE_IDENTITY returns the new status id, so the assert can compare it with what the
            // import stored.
            int statusId = Convert.ToInt32(MIDALOR.COM.SQLWrap.DataProvider.GetDataTable("insert into CooStatus (statusName, companyId) values (@s, 1) select SCOPE_IDENTITY() as id", Conn,
                new System.Data.SqlClient.SqlParameter("@s", status)).Rows[0][0]);
            var gd = ZentevioTests.Gd(Conn, 1, false);
            // Headers are matched to patterns by pName regardless of case, so the header Who meets
            // the pName who.
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 7, pName = "who", pTypeId = 12 },
                new CooItemPatternDTO { ID = 2, categoryId = 7, pName = "state", pTypeId = 13 }, new CooItemPatternDTO { ID = 3, categoryId = 7, pName = "note", pTypeId = 5 } };
            var t = new DataTable();
            t.Columns.Add("Who");
            t.Columns.Add("state");
            t.Columns.Add("note");
            t.Rows.Add(name, status, "hello");

            // Category 7 picks these three patterns; the single item holds the user's Guid under
            // pattern 1, the status id under 2 and the text unchanged under 3.
            var item = dataop.DataTable2ListItem(gd, t, 7).Single();

            Assert.Equal(7, item.categoryId);
            Assert.Equal(user.ToString(), item.GETVAL(1).ToString());
            Assert.Equal(statusId, Convert.ToInt32(item.GETVAL(2)));
            Assert.Equal("hello", item.GETVAL(3));
        }

        [Fact]
        public void DataTable2ListItemTakesPaddedHeadersAnyCaseNamesRepeatedNamesAndSeveralStatuses()
        {
            string name = "dup" + Guid.NewGuid().ToString("N").Substring(0, 8), s1 = "s1" + Guid.NewGuid().ToString("N").Substring(0, 8), s2 = "s2" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var users = new[] { Guid.NewGuid(), Guid.NewGuid() };
            // Both users share the display name but have Guid user names, so only the display
            // column can match the sheet's name, and it matches two users.
            foreach (var u in users)
                MIDALOR.COM.SQLWrap.DataProvider.ExecuteSql("insert into aspnet_Users (ApplicationId, UserId, UserName, LoweredUserName, IsAnonymous, LastActivityDate, XingMing) values (@a, @u, @l, @l, 0, getdate(), @n)", Conn,
                    new System.Data.SqlClient.SqlParameter("@a", Guid.NewGuid()), new System.Data.SqlClient.SqlParameter("@u", u), new System.Data.SqlClient.SqlParameter("@l", u.ToString()), new System.Data.SqlClient.SqlParameter("@n", name));
            // s1 is inserted twice, giving two status ids for one name, and s2 gets ids[2].
            var ids = new[] { s1, s1, s2 }.Select(st => Convert.ToInt32(MIDALOR.COM.SQLWrap.DataProvider.GetDataTable("insert into CooStatus (statusName, companyId) values (@s, 1) select SCOPE_IDENTITY() as id", Conn,
                new System.Data.SqlClient.SqlParameter("@s", st)).Rows[0][0])).ToList();
            var gd = ZentevioTests.Gd(Conn, 1, false);
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 7, pName = "Who", pTypeId = 12 },
                new CooItemPatternDTO { ID = 2, categoryId = 7, pName = "state", pTypeId = 13 }, new CooItemPatternDTO { ID = 4, categoryId = 7, pName = "states", pTypeId = 15 } };
            var t = new DataTable();
            t.Columns.Add("who");
            // The header is padded with spaces and must still match the pName state.
            t.Columns.Add(" state ");
            t.Columns.Add("states");
            t.Rows.Add(name, s2, s2 + "," + s1);

            var item = dataop.DataTable2ListItem(gd, t, 7).Single();

            Assert.Contains(item.GETVAL(1).ToString(), users.Select(u => u.ToString()));
            Assert.Equal(ids[2], Convert.ToInt32(item.GETVAL(2)));
            // The cell s2,s1 becomes ids[2] followed by one of the two s1 ids, joined by a comma
            // in the cell's order.
            Assert.True(item.GETVAL(4).ToString() == ids[2] + "," + ids[0] || item.GETVAL(4).ToString() == ids[2] + "," + ids[1]);
        }

        /// <summary>
        /// Writes a one-sheet workbook whose cells are all inline strings; rows are 1-based, and a
        /// row can hold at most three cells, A to C.
        /// </summary>
        static void Template(string file, params string[][] rows)
        {
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Create(file, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                var ws = wb.AddNewPart<DocumentFormat.OpenXml.Packaging.WorksheetPart>();
                var data = new DocumentFormat.OpenXml.Spreadsheet.SheetData();
                for (int i = 0; i < rows.Length; i++)
                {
                    var row = new DocumentFormat.OpenXml.Spreadsheet.Row { RowIndex = (uint)i + 1 };
                    for (int j = 0; j < rows[i].Length; j++)
                        row.Append(new DocumentFormat.OpenXml.Spreadsheet.Cell { CellReference = "ABC"[j] + (i + 1).ToString(), DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString,
                            InlineString = new DocumentFormat.OpenXml.Spreadsheet.InlineString(new DocumentFormat.OpenXml.Spreadsheet.Text(rows[i][j])) });
                    data.Append(row);
                }
                ws.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet(new DocumentFormat.OpenXml.Spreadsheet.Columns(dataop.CreateColumnData(1, 4, 12)), data);
                wb.Workbook.AppendChild(new DocumentFormat.OpenXml.Spreadsheet.Sheets(new DocumentFormat.OpenXml.Spreadsheet.Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "s" }));
            }
        }

        // A record <code> of a new category with two items (fig with the image <img>, plum) in a child
        // category, and the GETDATA of its page 50 with the list on page 51; files go under dir.
        GETDATA Order(string code, string img, string moreItems = "")
        {
            // The main category gets a random six-digit id and the child gets the next one, so
            // each call has tables of its own; column c<n> holds the value of pattern n.
            var rnd = new Random();
            int main = rnd.Next(100000, 999999), child = main + 1;
            MIDALOR.COM.SQLWrap.DataProvider.ExecuteSql("create table CyvaVel_" + main + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c1 nvarchar(max))", Conn);
            MIDALOR.COM.SQLWrap.DataProvider.ExecuteSql("create table CyvaVel_" + child + " (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c11 nvarchar(max), c12 decimal(18,2), c13 uniqueidentifier, c14 uniqueidentifier)", Conn);
            Guid rec = Guid.NewGuid(), att = Guid.NewGuid();
            MIDALOR.COM.SQLWrap.DataProvider.ExecuteSql("insert into CyvaVel_" + main + " ([status], server_identity, c1) values (1, @r, @c)", Conn, new System.Data.SqlClient.SqlParameter("@r", rec), new System.Data.SqlClient.SqlParameter("@c", code));
            // fig has qty 3 and the attachment att, plum has qty 4.5 and no attachment, and both
            // point back to the record through c13; moreItems appends further rows to the same
            // VALUES list and may use @r.
            MIDALOR.COM.SQLWrap.DataProvider.ExecuteSql("insert into CyvaVel_" + child + " ([status], server_identity, c11, c12, c13, c14) values (1, newid(), 'fig', 3, @r, @a), (1, newid(), 'plum', 4.5, @r, null)" + moreItems, Conn,
                new System.Data.SqlClient.SqlParameter("@r", rec), new System.Data.SqlClient.SqlParameter("@a", att));
            // The attachment's path is relative to fileServer, and a 4 by 3 PNG is saved there so
            // the export has a picture to embed.
            MIDALOR.COM.SQLWrap.DataProvider.ExecuteSql("insert into Attachment (Filename, FilePath, companyId, att_identity) values (@f, '1/img/' + @f, 1, @a)", Conn, new System.Data.SqlClient.SqlParameter("@a", att), new System.Data.SqlClient.SqlParameter("@f", img));
            Directory.CreateDirectory(Path.Combine(dir, "1", "temp"));
            Directory.CreateDirectory(Path.Combine(dir, "1", "img"));
            using (var bmp = new System.Drawing.Bitmap(4, 3))
                bmp.Save(Path.Combine(dir, "1", "img", img), System.Drawing.Imaging.ImageFormat.Png);
            var configs = ZentevioTests.Gd(Conn, 1, false).configurations;
            configs.Add(new CooConfigurationDTO { configuration_key = "fileServer", configuration_value = dir + Path.DirectorySeparatorChar });
            // Page 50 shows pattern 1 of the main category, and its child page 51 lists patterns
            // 11 and 12 of the child category.
            var gd = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false }, { "pageId", (int?)50 },
                { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 50, categoryId = main }, new CooPageDTO { ID = 51, parentId = 50, categoryId = child, pageType = 1 } } },
                { "elements", new List<CooPageElementDTO> { new CooPageElementDTO { pageId = 50, patternId = 1 }, new CooPageElementDTO { pageId = 51, patternId = 11 }, new CooPageElementDTO { pageId = 51, patternId = 12 } } } } });
            gd.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = main, pName = "code", pTypeId = 5 },
                new CooItemPatternDTO { ID = 11, categoryId = child, pName = "item", pTypeId = 5 }, new CooItemPatternDTO { ID = 12, categoryId = child, pName = "qty", pTypeId = 4 },
                new CooItemPatternDTO { ID = 13, categoryId = child, pTypeId = 23 }, new CooItemPatternDTO { ID = 14, categoryId = child, pTypeId = 11 } };
            // The join links the child category to the record through pattern 13, whose c13 column
            // holds the record's server_identity.
            gd.viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { v_categoryId = child, baseId = 13 } };
            return gd;
        }

        [Fact]
        public void ExcelReplaceWrapFillsTheTemplateForOneRecordAndItsList()
        {
            string fs = dir + Path.DirectorySeparatorChar;
            // The extra row has status 0 and must not appear in the output.
            var gd = Order("A12", "a.png", ", (0, newid(), 'gone', 1, @r, null)");
            // Template rows: 1 is the title, 2 the list row, 3 and 4 are blank and 5 is the total;
            // rows 2 to 4 form the list block.
            Template(fs + "tpl.xlsx", new[] { "Order {code}", "", "" }, new[] { "{item}", "{qty}", "" }, new[] { "", "", "" }, new[] { "", "", "" }, new[] { "total", "", "" });
            string message = null;
            // mergeTxtColumnMap 0:11 and mergeImageColumnMap 3:14 name the zero-based columns A
            // and D, and baseFormula and baseSum take the row number in {0}.
            var tpl = Newtonsoft.Json.Linq.JObject.FromObject(new { startRowIndex = 2, endRowIndex = 4, referPatId = 13, mergeTxtColumnMap = "0:11", baseFormula = "B{0}*2", baseSum = "C{0}", fileId = 1, mergeImageColumnMap = "3:14" });

            var mainDt = excel.ExcelReplaceWrap(gd, Newtonsoft.Json.Linq.JObject.FromObject(new { FilePath = "tpl.xlsx" }), tpl, 1, ref message);

            Assert.Equal("A12", mainDt.Rows[0]["__c1"]);
            // The filled workbook is saved as 1/temp/<code>.xlsx under fileServer, and that
            // relative path comes back in message.
            Assert.Equal("1/temp/A12.xlsx", message);
            var sheet = dataop.dataSetFromExcel(fs + "1\\temp\\A12.xlsx", false).Tables[0];
            // The list block becomes one row for each live child item, and the total moves up to
            // follow them.
            Assert.Equal(new[] { "Order A12", "fig|3", "plum|4.5", "total" }, sheet.Rows.Cast<DataRow>().Select(r => r[1] is DBNull || r[1].ToString() == "" ? r[0].ToString() : r[0] + "|" + r[1]));
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(Path.Combine(dir, "1", "temp", "A12.xlsx"), false))
            {
                var ws = doc.WorkbookPart.WorksheetParts.First();
                // Per list row, B{0}*2 gives B2*2 and B3*2, and the sum covers the list rows,
                // C2:C3.
                Assert.Equal(new[] { "B2*2", "B3*2", "SUM(C2:C3)" }, ws.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.CellFormula>().Select(f => f.Text));
                // The record's list rows are merged in A and D, and fig's picture is the only
                // image.
                Assert.Equal(new[] { "D2:D3", "A2:A3" }, ws.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.MergeCell>().Select(m => m.Reference.Value));
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "1", "img", "a.png")), new BinaryReader(ws.DrawingsPart.ImageParts.Single().GetStream()).ReadBytes(100000));
            }
        }

        [Fact]
        public void ExcelReplaceWrapDropsMergesOfRemovedRowsAndTakesAValuedFormulaCellNoWidthsAndAGroupWithoutImage()
        {
            string fs = dir + Path.DirectorySeparatorChar;
            var gd = Order("B7", "b.png");
            // This time rows 2 to 5 form the list block, with the total in row 6.
            Template(fs + "tpl.xlsx", new[] { "Order {code}", "", "" }, new[] { "{item}", "{qty}", "" }, new[] { "", "", "" }, new[] { "", "", "" }, new[] { "", "", "" }, new[] { "total", "", "" });
            // No column widths, merges inside the removed rows 4 to 5 and below them, and a value in the formula cell C2.
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(fs + "tpl.xlsx", true))
            {
                var ws = doc.WorkbookPart.WorksheetParts.First().Worksheet;
                ws.RemoveAllChildren<DocumentFormat.OpenXml.Spreadsheet.Columns>();
                ws.InsertAfter(new DocumentFormat.OpenXml.Spreadsheet.MergeCells(new DocumentFormat.OpenXml.Spreadsheet.MergeCell { Reference = "B4:C4" },
                    new DocumentFormat.OpenXml.Spreadsheet.MergeCell { Reference = "B5:C5" }, new DocumentFormat.OpenXml.Spreadsheet.MergeCell { Reference = "A6:C6" }), ws.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>());
                var c2 = ws.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().First(c => c.CellReference == "C2");
                c2.RemoveAllChildren();
                c2.DataType = null;
                // C2 gets a plain value of 0 instead of inline text, and the output must still
                // hold a formula there.
                c2.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue("0");
                ws.Save();
            }
            string message = null;
            // With referPatId 0 there is no grouping, so each list row is merged only with itself.
            var tpl = Newtonsoft.Json.Linq.JObject.FromObject(new { startRowIndex = 2, endRowIndex = 5, referPatId = 0, mergeTxtColumnMap = "0:11", baseFormula = "B{0}*2", baseSum = "C{0}", fileId = 1, mergeImageColumnMap = "3:14" });

            excel.ExcelReplaceWrap(gd, Newtonsoft.Json.Linq.JObject.FromObject(new { FilePath = "tpl.xlsx" }), tpl, 1, ref message);

            var sheet = dataop.dataSetFromExcel(fs + "1\\temp\\B7.xlsx", false).Tables[0];
            Assert.Equal(new[] { "Order B7", "fig|3", "plum|4.5", "total" }, sheet.Rows.Cast<DataRow>().Select(r => r[1] is DBNull || r[1].ToString() == "" ? r[0].ToString() : r[0] + "|" + r[1]));
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(Path.Combine(dir, "1", "temp", "B7.xlsx"), false))
            {
                var ws = doc.WorkbookPart.WorksheetParts.First();
                Assert.Equal(new[] { "B2*2", "B3*2", "SUM(C2:C3)" }, ws.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.CellFormula>().Select(f => f.Text));
                Assert.IsType<DocumentFormat.OpenXml.Spreadsheet.CellFormula>(ws.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().First(c => c.CellReference == "C2").FirstChild);
                // The merges inside the removed rows 4 and 5 are gone, and A6:C6 moves up two rows
                // to A4:C4 because the four-row block 2 to 5 shrank to two data rows.
                Assert.Equal(new[] { "A2:A2", "A3:A3", "A4:C4", "D2:D2", "D3:D3" }, ws.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.MergeCell>().Select(m => m.Reference.Value).OrderBy(m => m));
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "1", "img", "b.png")), new BinaryReader(ws.DrawingsPart.ImageParts.Single().GetStream()).ReadBytes(100000));
            }
        }
    }
}
