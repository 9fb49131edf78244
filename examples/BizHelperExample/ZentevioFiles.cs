// zentevio's site-designer and Excel jobs as the host calls them: GETDATA built from the args
// dictionary (configurations path, nodePath, serverPath, fileServer; queryString), on folders made here.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using zentevio;

/// <summary>
/// A small folder tree is built under the temp path and each zentevio job is called on it, then the
/// Excel helpers. The database-backed Excel jobs sit in a try, so a missing server only prints a
/// message.
/// </summary>
static class ZentevioFilesExample
{
    public static void Run(string dbConn)
    {
        // w is root with every forward slash turned into a backslash, because the zentevio jobs
        // split and join their configured paths on backslashes only.
        string root = Path.Combine(Path.GetTempPath(), "zentevio_example"), w = root.Replace('/', '\\');
        // f turns a backslash-relative name into a path under root with the system's separator, so
        // put and the reads work on any OS.
        Func<string, string> f = rel => Path.Combine(root, rel.Replace('\\', Path.DirectorySeparatorChar));
        // put creates the parent folders before writing, so any nested name can be written in one
        // call.
        Action<string, string> put = (rel, text) => { Directory.CreateDirectory(Path.GetDirectoryName(f(rel))); File.WriteAllText(f(rel), text); };
        // savefile and fileinfo split the path configuration w\www\CooApp\ into folder CooApp and
        // w\www\, and read config.txt there. They then swap w\www\ for this webDirectory, so site
        // files resolve under w\web\CooApp\.
        put(@"www\config.txt", JsonConvert.SerializeObject(new { webDirectory = w + @"\web\" }));
        put(@"web\CooApp\index.html", "<!--head.html--><!--head.html-->");
        // savefile rewrites every "?digits" here when cooconfig.js is saved. The saved content
        // "var c = { version: 2 };" yields version 2, so a.js?1 becomes a.js?2.
        put(@"web\CooApp\web\index.html", "<script src=\"a.js?1\"></script>");
        // This file sits in a company's design folder, the sitePath that pathType 1 paths resolve
        // under.
        put(@"web\CooApp\web\design\1\head.html", "<b>hi</b>");
        Directory.CreateDirectory(f(@"web\CooApp\web\icons"));
        // nodePath is w\node\src\. fileinfo with pathType 3 strips "nodeDirectory\src\" from the
        // request, leaving app.js, and reads w\node\src\app.js.
        put(@"node\src\app.js", "run()");
        // Both files lie under the serverPath folder, and the index carries a "?1" suffix.
        put(@"server\web\cooConfig.js", "var cfg = { \"configObj\": { \"title\": \"a\", \"version\": \"1\" } };");
        put(@"server\web\index.html", "<link href=\"s.css?1\">");
        // The image lies in the fileServer folder, in a company 1 subfolder.
        put(@"files\1\up\a.png", "png");
        var configs = new List<CooConfigurationDTO> {
            new CooConfigurationDTO { configuration_key = "db_conn", configuration_value = dbConn },
            new CooConfigurationDTO { configuration_key = "companyId", configuration_value = "1" },
            new CooConfigurationDTO { configuration_key = "path", configuration_value = w + @"\www\CooApp\" },
            new CooConfigurationDTO { configuration_key = "nodePath", configuration_value = w + @"\node\src\" },
            new CooConfigurationDTO { configuration_key = "serverPath", configuration_value = w + @"\server\" },
            new CooConfigurationDTO { configuration_key = "fileServer", configuration_value = w + @"\files\" } };
        // A string queryString is passed as is; any other value is serialized to JSON first, so
        // "{}" stays an empty object.
        Func<object, GETDATA> gd = q => new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false },
            { "queryString", q as string ?? JsonConvert.SerializeObject(q) } } });

        // site\cooconfig.js loses its "site\" prefix and lands in the company's design folder. Its
        // name also triggers the rewrite of the index version.
        Show("savefile", dataop.savefile(gd(new { path = @"site\cooconfig.js", pathType = 1, data = "var c = { version: 2 };" })).data);
        // The reply is {"filecontent":"run()"} once the path resolves inside nodePath.
        Show("fileinfo", dataop.fileinfo(gd(new { path = @"nodeDirectory\src\app.js", pathType = 3 })).data);
        Show("createfile", dataop.createfile(gd(new { path = "site", pathType = 1, name = "css" })).data);
        Show("parseTemplate", dataop.parseTemplate(gd("{}")).data);
        Show("saveConfig", dataop.saveConfig(gd(new { title = "shop", version = "3" })).data);
        Show("myfiles", dataop.myfiles(gd(new { pageIndex = 1, pageSize = 20, pathType = 0 })).data);
        // filesMtime takes an array of entries, each with id, isDirectory and mtime, instead of a
        // single object.
        Show("filesMtime", dataop.filesMtime(gd(new[] { new { id = @"x\nodeDirectory\src\app.js", isDirectory = false, mtime = DateTime.Now } })).data);
        // pathType 2 points at webDirectory, here with the web subfolder, and the uploaded file is
        // given by its file-server URL.
        Show("afterFileUpload", dataop.afterFileUpload(gd(new { pathType = 2, relativePath = @"webDirectory\web",
            attachmentList = new[] { new AttachmentDTO { Filename = "a.png", FilePath = "http://files/1/up/a.png" } } })).data);

        // Excel: a DataSet written as .xlsx, read back with or without a header row, blank rows dropped.
        var t = new DataTable("list");
        t.Columns.Add("name");
        t.Columns.Add("qty");
        t.Rows.Add("fig", "3");
        t.Rows.Add("", "");
        var ds = new DataSet();
        ds.Tables.Add(t);
        dataop.ExportDataSet2(ds, f("list.xlsx"), new List<string>(), new List<CooItemPatternDTO>());
        Show("dataSetFromExcel", dataop.ClearEmptyDataTableRow(dataop.dataSetFromExcel(f("list.xlsx")).Tables[0]));
        // Passing false reads the first row as data, so the column names appear as a row.
        Show("dataSetFromExcel (no header)", dataop.dataSetFromExcel(f("list.xlsx"), false).Tables[0]);
        try
        {
            var g = gd("{}");
            // The pattern's pName matches the table's first column name, within category 7, the
            // category passed to the call.
            g.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 7, pName = "name", pTypeId = 5 } };
            Show("DataTable2ListItem", dataop.DataTable2ListItem(g, t, 7));

            // excel.ExcelReplaceWrap: record 1 of category 911 and its rows of 912 (c13 links them) fill tpl.xlsx.
            foreach (var sql in new[] { "drop table if exists CyvaVel_911", "drop table if exists CyvaVel_912",
                "create table CyvaVel_911 (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c1 nvarchar(max))",
                "create table CyvaVel_912 (ID int identity(1,1) primary key, [status] int, server_identity uniqueidentifier, c11 nvarchar(max), c12 decimal(18,2), c13 uniqueidentifier)",
                "declare @r uniqueidentifier = newid() insert into CyvaVel_911 ([status], server_identity, c1) values (1, @r, 'A12') insert into CyvaVel_912 ([status], server_identity, c11, c12, c13) values (1, newid(), 'fig', 3, @r), (1, newid(), 'plum', 4.5, @r)" })
                MIDALOR.COM.SQLWrap.DataProvider.ExecuteSql(sql, dbConn);
            // The company 1 temp folder under the file folder is created ahead of the call.
            Directory.CreateDirectory(f(@"files\1\temp"));
            // This builds a one-sheet template: A1 to A4 hold "Order {code}", "{item}", an empty
            // cell and "total", one per row.
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Create(f(@"files\tpl.xlsx"), DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                var ws = wb.AddNewPart<DocumentFormat.OpenXml.Packaging.WorksheetPart>();
                var cells = new[] { "Order {code}", "{item}", "", "total" };
                ws.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet(new DocumentFormat.OpenXml.Spreadsheet.Columns(dataop.CreateColumnData(1, 3, 12)), new DocumentFormat.OpenXml.Spreadsheet.SheetData(cells.Select((c, i) =>
                    new DocumentFormat.OpenXml.Spreadsheet.Row(new DocumentFormat.OpenXml.Spreadsheet.Cell { CellReference = "A" + (i + 1), DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString,
                        InlineString = new DocumentFormat.OpenXml.Spreadsheet.InlineString(new DocumentFormat.OpenXml.Spreadsheet.Text(c)) }) { RowIndex = (uint)i + 1 })));
                wb.Workbook.AppendChild(new DocumentFormat.OpenXml.Spreadsheet.Sheets(new DocumentFormat.OpenXml.Spreadsheet.Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "s" }));
            }
            // fileServer is reset to the files folder in the OS's own form with a trailing
            // separator, the same folder the template was created in.
            configs[5].configuration_value = Path.Combine(root, "files") + Path.DirectorySeparatorChar;
            // Page 50 shows category 911 and its child page 51 shows 912. The elements put pattern
            // 1 on page 50 and pattern 11 on page 51.
            var e = new GETDATA(new object[] { new Dictionary<string, object> { { "configurations", configs }, { "zentevioCrossProcessInit", false }, { "pageId", (int?)50 },
                { "pages", new List<CooPageDTO> { new CooPageDTO { ID = 50, categoryId = 911 }, new CooPageDTO { ID = 51, parentId = 50, categoryId = 912, pageType = 1 } } },
                { "elements", new List<CooPageElementDTO> { new CooPageElementDTO { pageId = 50, patternId = 1 }, new CooPageElementDTO { pageId = 51, patternId = 11 } } } } });
            // Patterns 1, 11 and 12 name columns c1, c11 and c12 of the two tables as code, item
            // and qty; code and item match the {code} and {item} placeholders.
            e.pats = new List<CooItemPatternDTO> { new CooItemPatternDTO { ID = 1, categoryId = 911, pName = "code", pTypeId = 5 },
                new CooItemPatternDTO { ID = 11, categoryId = 912, pName = "item", pTypeId = 5 }, new CooItemPatternDTO { ID = 12, categoryId = 912, pName = "qty", pTypeId = 4 } };
            // The view join marks column 13 of category 912 as the link to the base record.
            e.viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { v_categoryId = 912, baseId = 13 } };
            string message = null;
            // Template rows 2 to 3, the {item} row and the empty row, form the span. The record
            // passed is ID 1, the only row of CyvaVel_911.
            excel.ExcelReplaceWrap(e, Newtonsoft.Json.Linq.JObject.FromObject(new { FilePath = "tpl.xlsx" }), Newtonsoft.Json.Linq.JObject.FromObject(new { startRowIndex = 2, endRowIndex = 3,
                referPatId = 0, mergeTxtColumnMap = "", baseFormula = "B{0}*2", baseSum = "C{0}", fileId = 1, mergeImageColumnMap = "" }), 1, ref message);
            // message comes back as a path relative to the files folder. It is read back without a
            // header so every row prints.
            Show("ExcelReplaceWrap " + message, dataop.dataSetFromExcel(Path.Combine(root, "files") + Path.DirectorySeparatorChar + message.Replace('/', '\\'), false).Tables[0]);
        }
        catch (Exception e)
        {
            // A failure in the database-backed jobs is printed instead of ending the run.
            Console.WriteLine("database jobs failed: " + e.Message);
        }
    }

    static void Show(string job, object result)
    {
        // Results that are already text are printed as they are; anything else is printed as JSON.
        Console.WriteLine(job + ": " + (result as string ?? JsonConvert.SerializeObject(result)));
    }
}
