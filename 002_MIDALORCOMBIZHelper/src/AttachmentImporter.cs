/*
 * Turns spreadsheets and zipped images into database rows. Import_Zip_Images unpacks a zip of
 * images, copies each image under a per-company, per-day folder and bulk inserts one row per image
 * into the attachment table. Import hands an already read DataTable to checkData, which checks and
 * maps the rows and splits off the rejected ones. The kept rows are bulk copied into a
 * per-category table, and the rejected ones are written by ExportDataSet to an xlsx file recorded
 * in the Attachment table. Both importers read settings from the configuration list at args[7] and
 * build relative paths with backslashes, which fsPath converts before any disk access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Excel;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using ICSharpCode.SharpZipLib.Zip;

namespace MIDALOR.COM.BIZHelper
{
    public class AttachmentImporter
    {
        /// <summary>
        /// Uses the binary reader for paths ending in ".xls" and the Open XML reader for everything
        /// else. The first row supplies the column names. Any exception while opening or reading is
        /// swallowed, so a missing or unreadable file gives an empty result rather than an error.
        /// </summary>
        public static DataTable Get_table_from_exel(string excel_path)
        {
            DataSet ds = new DataSet();
            try
            {
                FileStream stream = File.Open(excel_path, FileMode.Open, FileAccess.Read);
                IExcelDataReader excelReader;
                if (excel_path.EndsWith(".xls"))
                {
                    excelReader = ExcelReaderFactory.CreateBinaryReader(stream);
                }
                else
                {
                    excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);
                }
                excelReader.IsFirstRowAsColumnNames = true;
                ds = excelReader.AsDataSet();
                excelReader.Close();
            }
            catch (Exception)
            {
            }
            // When reading failed or the workbook had no sheets, an empty table with no columns is
            // returned. Otherwise only the first sheet is returned and any later sheets are
            // ignored.
            if (ds.Tables.Count == 0)
            {
                return new DataTable();
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Expects the current user at args[5], the configuration list at args[7] and the zip path
        /// at args[8]. The returned table has one row per extracted image. execute_time holds the
        /// milliseconds spent on the bulk insert alone and stays 0 if the method returns early.
        /// </summary>
        public static DataTable Import_Zip_Images(object[] args, out long execute_time)
        {
            var attachment_table = new DataTable();
            attachment_table.Columns.Add("Filename");
            attachment_table.Columns.Add("FilePath");
            attachment_table.Columns.Add("UserId", typeof(Guid));
            attachment_table.Columns.Add("UploadDate");
            attachment_table.Columns.Add("companyId");
            attachment_table.Columns.Add("Ext");
            attachment_table.Columns.Add("att_identity", typeof(Guid));

            // "sku" and "first_image" stay only in the returned table. The bulk copy below maps
            // just the first seven columns.
            attachment_table.Columns.Add("sku");
            attachment_table.Columns.Add("first_image", typeof(Guid));

            execute_time = 0;

            var configuration_list = args[7] as List<CooConfigurationDTO>;
            var attachment_zip = args[8] as string;
            
            // Keys are compared in lower case, so "DB_Conn" also matches. When a key appears more
            // than once, the first entry wins. If any of the five keys is missing, the method
            // returns the empty table before touching the disk or the database.
            var db_conns = configuration_list.Where(x => x.configuration_key.ToLower() == "db_conn").ToList();
            if (db_conns.Count == 0) return attachment_table;
            var db_conn = db_conns[0].configuration_value;

            var temp_folders = configuration_list.Where(x => x.configuration_key.ToLower() == "temp_folder").ToList();
            if (temp_folders.Count == 0) return attachment_table;
            string temp_folder = temp_folders[0].configuration_value;

            var att_folders = configuration_list.Where(x => x.configuration_key.ToLower() == "att_folder").ToList();
            if (att_folders.Count == 0) return attachment_table;
            string att_folder = att_folders[0].configuration_value;

            var debug_logs = configuration_list.Where(x => x.configuration_key.ToLower() == "debug_log").ToList();
            if (debug_logs.Count == 0) return attachment_table;
            string debug_log = debug_logs[0].configuration_value;

            var companyids = configuration_list.Where(x => x.configuration_key.ToLower() == "companyid").ToList();
            if (companyids.Count == 0) return attachment_table;
            // Convert.ToInt32 throws when the companyid value is not a whole number.
            var companyId = Convert.ToInt32(companyids[0].configuration_value);

            // Each folder gets a trailing separator so that names can be appended by plain
            // concatenation, as the paths below do.
            debug_log = normalizePath(debug_log);
            att_folder = normalizePath(att_folder);
            temp_folder = normalizePath(temp_folder);

            var currentUser = args[5] as cUser;

            var unzipper = new FastZip();
            // FastZip takes a semicolon separated list of regular expressions. Only entries whose
            // names end in .png, .jpg or .jpeg are extracted, and the folder structure inside the
            // zip is kept under temp_folder.
            var extension_filter = @"\.png$;\.jpg$;\.jpeg$;";
            Directory.CreateDirectory(temp_folder);
            unzipper.ExtractZip(attachment_zip, temp_folder, extension_filter);

            string current_folder = string.Empty;
            var folder_queue = new Queue<string>();
            folder_queue.Enqueue(temp_folder);
            // Keeps only the digits of the current short date string, so the folder name carries
            // no separators. The digit order follows the machine's culture.
            var today = Regex.Replace(DateTime.Now.ToShortDateString(), @"\D", "");

            // The day folder is created once, before the loop, because every copied image for this
            // call lands in that one folder.
            Directory.CreateDirectory(fsPath(att_folder + companyId + "\\" + today));
            // Walks the folders breadth first. The files of a folder are handled before its
            // subfolders, which are queued in the order they are enumerated.
            while (folder_queue.Count > 0)
            {
                current_folder = folder_queue.Dequeue();
                // first_image is reset for each folder. Every row from one folder therefore
                // carries the att_identity of the first file enumerated in it, for example the
                // same Guid on all three images of one product folder.
                var first_image = Guid.Empty;
                foreach (var image_path in Directory.EnumerateFiles(current_folder))
                {
                    var ext = Path.GetExtension(image_path);

                    var row = attachment_table.NewRow();
                    // The path relative to the temp folder, with separators turned into
                    // underscores. For example, "A1\x.png" becomes "A1_x.png". This works because
                    // temp_folder ends with a separator.
                    row["Filename"] = Regex.Replace(image_path.Replace(temp_folder, ""), @"\\|\/", "_");
                    // The new Guid doubles as the stored file name, so two images with the same
                    // name in different zip folders cannot overwrite each other.
                    row["att_identity"] = Guid.NewGuid();
                    // The stored path is relative to att_folder, for example "12\<digits of
                    // today>\<guid>.png" for company 12.
                    row["FilePath"] = companyId + "\\" + today + "\\" + row["att_identity"].ToString() + ext;
                    // Needs args[5] to be a cUser whose UserId has a value. Otherwise this line
                    // throws.
                    row["UserId"] = currentUser.UserId.Value;
                    row["UploadDate"] = DateTime.Now.ToString();
                    row["companyId"] = companyId;
                    row["Ext"] = ext;
                    // The regex takes the last path segment before the file name, which is the
                    // name of the folder directly holding the image. For "…\temp\A1\x.png" it
                    // gives "A1". For an image at the top of the zip, it gives the temp folder's
                    // own name.
                    row["sku"] = Regex.Match(image_path, @"[^\\\/]+(?=[\\\/][^\\\/]+$)", RegexOptions.IgnoreCase).Value ?? string.Empty;
                    if (first_image == Guid.Empty)
                    {
                        first_image = new Guid(row["att_identity"].ToString());
                    }
                    row["first_image"] = first_image;

                    attachment_table.Rows.Add(row);

                    // The copy goes to the Guid-named file and is then passed to util.MakeThumbImg
                    // with 200. The copying happens before any database write, so if a copy
                    // throws, the files copied so far stay on disk and no rows are inserted.
                    File.Copy(image_path, fsPath(att_folder + companyId + "\\" + today + "\\" + row["att_identity"].ToString() + ext));
                    CyvaVel.Core.util.MakeThumbImg(fsPath(att_folder + companyId + "\\" + today + "\\" + row["att_identity"].ToString() + ext), 200);
                }

                foreach (var sub_folder in Directory.EnumerateDirectories(current_folder))
                {
                    folder_queue.Enqueue(sub_folder);
                }
            }

            // The bulk insert runs only after every image has been copied, as one batch over the
            // whole table.
            using (var destinationConnection = new SqlConnection(db_conn))
            {
                destinationConnection.Open();
                // The stopwatch starts after the connection opens, so execute_time leaves out
                // connection time.
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                using (var bulkCopy = new SqlBulkCopy(destinationConnection))
                {
                    bulkCopy.DestinationTableName = "attachment";

                    bulkCopy.ColumnMappings.Add("Filename", "Filename");
                    bulkCopy.ColumnMappings.Add("FilePath", "FilePath");
                    bulkCopy.ColumnMappings.Add("UserId", "UserId");
                    bulkCopy.ColumnMappings.Add("UploadDate", "UploadDate");
                    bulkCopy.ColumnMappings.Add("companyId", "companyId");
                    bulkCopy.ColumnMappings.Add("Ext", "Ext");
                    bulkCopy.ColumnMappings.Add("att_identity", "att_identity");

                    bulkCopy.WriteToServer(attachment_table);
                    execute_time = stopwatch.ElapsedMilliseconds;
                }
                // The extracted files are deleted only when the temp folder path contains "temp"
                // in any case. Deletion also happens only after the bulk copy succeeded. With any
                // other folder name the extracted images are left in place.
                if (temp_folder.ToLower().Contains("temp"))
                {
                    Directory.Delete(temp_folder, true);
                }
            }

            return attachment_table;
        }

        /// <summary>
        /// Appends a trailing directory separator if one is missing, so folder and file names can
        /// be joined by plain concatenation. For example, "D:\att" becomes "D:\att\".
        /// </summary>
        private static string normalizePath(string p)
        {
            // An empty string becomes a bare separator.
            if (p.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return p;
            }
            else
            {
                return p + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// A path joined with backslashes, as stored in FilePath, with the separator of the
        /// machine's file system.
        /// </summary>
        private static string fsPath(string p)
        {
            return p.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Reads statuses, users, status maps and item patterns from args[1] to args[4] and the
        /// configuration from args[7]. dt is cleaned by checkData, and its kept rows go to the
        /// table named after the first pattern's categoryId. The returned AttachmentDTO gets an ID
        /// only when some rows were rejected and an error file was written.
        /// </summary>
        public static AttachmentDTO Import(List<object> args, DataTable dt, string db_conn, out int success_count, out int fail_count, out long execute_time)
        {
            var file = new AttachmentDTO();
            success_count = 0;
            fail_count = 0;
            execute_time = 0;
            var allstatus = args[1] as List<CooStatusDTO>;
            var allusers = args[2] as List<cUser>;
            var allmaps = args[3] as List<CooStatusMapDTO>;
            var pats = args[4] as List<CooItemPatternDTO>;
            var configuration = args[7] as List<CooConfigurationDTO>;
            var error_table = AttachmentImporter.checkData(allstatus, allusers, allmaps, ref dt, pats);
            // checkData replaces dt through ref with only the kept rows, so the row counts before
            // and after that call differ.
            success_count = dt.Rows.Count;
            fail_count = error_table.Rows.Count;
            // Unlike Import_Zip_Images, these keys must match case exactly. SingleOrDefault throws
            // when a key appears twice. The fileServer value is used without normalizePath, so it
            // must already end with a separator for the joined path to be right.
            var att_folder = configuration.SingleOrDefault(x => x.configuration_key == "fileServer").configuration_value;
            var companyId = configuration.SingleOrDefault(x => x.configuration_key == "companyId").configuration_value;
            var today = Regex.Replace(DateTime.Now.ToShortDateString(), @"\D", "");
            if (!Directory.Exists(fsPath(att_folder + companyId + "\\" + today)))
            {
                Directory.CreateDirectory(fsPath(att_folder + companyId + "\\" + today));
            }
            file.att_identity = Guid.NewGuid();
            file.companyId = int.Parse(companyId);
            file.Filename = "none.xlxs";
            file.UploadDate = DateTime.Now;
            // This Guid is separate from att_identity, so the file name on disk differs from the
            // attachment's identity.
            file.FilePath = companyId + "\\" + today + "\\" + Guid.NewGuid() + ".xlsx";




            // The rejected rows are wrapped in a DataSet because ExportDataSet writes one
            // worksheet per table in a set.
            DataSet ds = new DataSet();
            ds.Tables.Add(error_table);
            if (fail_count > 0)
            {
                // The file name is a fixed prefix plus the digits of the current date and time,
                // plus ".xlsx", so exports made in different seconds get different names.
                file.Filename = "导入异常" + Regex.Replace(DateTime.Now.ToString(), @"\D", "") + ".xlsx";
                AttachmentImporter.ExportDataSet(ds, fsPath(att_folder + file.FilePath));
                using (var insertConnection = new SqlConnection(db_conn))
                using (var insertCommand = new SqlCommand(@"insert into [Attachment](att_identity,Filename,FilePath,UploadDate,companyId)
            values (@att_identity,@Filename,@FilePath,@UploadDate,@companyId) select @@identity ", insertConnection))
                {
                    insertCommand.Parameters.AddWithValue("@att_identity", (object)file.att_identity ?? DBNull.Value);
                    insertCommand.Parameters.AddWithValue("@Filename", (object)file.Filename ?? DBNull.Value);
                    insertCommand.Parameters.AddWithValue("@FilePath", (object)file.FilePath ?? DBNull.Value);
                    insertCommand.Parameters.AddWithValue("@UploadDate", (object)file.UploadDate ?? DBNull.Value);
                    insertCommand.Parameters.AddWithValue("@companyId", (object)file.companyId ?? DBNull.Value);
                    insertConnection.Open();
                    file.ID = Convert.ToInt32(insertCommand.ExecuteScalar());
                }
            }

            // The names are copied first because the loop below removes columns from dt, and
            // removing columns while enumerating dt.Columns itself would throw.
            var colList = new List<string>();
            foreach (DataColumn dc in dt.Columns)
            {
                colList.Add(dc.ColumnName);
            }

            using (var destinationConnection = new SqlConnection(db_conn))
            {
                destinationConnection.Open();
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                using (var bulkCopy = new SqlBulkCopy(destinationConnection))
                {
                    // Needs at least one pattern. An empty pats list throws here.
                    bulkCopy.DestinationTableName = "CyvaVel_" + pats[0].categoryId;

                    foreach (var name in colList)
                    {
                        // Columns match patterns ignoring case, and each matched column is mapped
                        // to a column named "c" plus the pattern ID, for example pattern 42 to
                        // c42. SingleOrDefault throws if two patterns share a name ignoring case.
                        if (pats.Any(x => x.pName.ToLower() == name.ToLower()))
                        {
                            var pat = pats.SingleOrDefault(x => x.pName.ToLower() == name.ToLower());
                            bulkCopy.ColumnMappings.Add(pat.pName, "c" + pat.ID);
                        }
                        else if (name != "status" && name != "server_identity")
                        {
                            // Columns with no pattern are removed, except status and
                            // server_identity. This drops "deleted" and the "_2" columns that
                            // checkData left holding the original text.
                            dt.Columns.Remove(name);

                        }
                    }
                    // checkData always adds these two columns, so they are mapped whatever the
                    // input contained.
                    bulkCopy.ColumnMappings.Add("status", "status");
                    bulkCopy.ColumnMappings.Add("server_identity", "server_identity");
                    bulkCopy.WriteToServer(dt);
                    execute_time = stopwatch.ElapsedMilliseconds;
                }
                return file;
            }
        }

        /// <summary>
        /// Writes each table of the set as its own worksheet, named by the table's TableName. Each
        /// sheet has a header row of column names, then one row per data row. Every cell is written
        /// as a string, and no cell references are set.
        /// </summary>
        public static void ExportDataSet(DataSet ds, string destination)
        {
            using (var workbook = SpreadsheetDocument.Create(destination, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                workbook.AddWorkbookPart();
                workbook.WorkbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                workbook.WorkbookPart.Workbook.Sheets = new DocumentFormat.OpenXml.Spreadsheet.Sheets();
                uint sheetId = 1;
                foreach (DataTable table in ds.Tables)
                {
                    var sheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
                    var sheetData = new SheetData();
                    sheetPart.Worksheet = new Worksheet(sheetData);

                    Sheets sheets = workbook.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                    string relationshipId = workbook.WorkbookPart.GetIdOfPart(sheetPart);

                    // For the first table no sheets exist yet, so sheetId stays 1. Each later
                    // sheet gets the highest existing id plus one, giving 1, 2, 3 and so on.
                    if (sheets.Elements<Sheet>().Count() > 0)
                    {
                        sheetId =
                            sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                    }
                    DocumentFormat.OpenXml.Spreadsheet.Sheet sheet = new DocumentFormat.OpenXml.Spreadsheet.Sheet() { Id = relationshipId, SheetId = sheetId, Name = table.TableName };
                    sheets.Append(sheet);
                    var headerRow = new Row();

                    List<String> columns = new List<string>();
                    foreach (System.Data.DataColumn column in table.Columns)
                    {
                        columns.Add(column.ColumnName);

                        Cell cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(column.ColumnName);
                        headerRow.AppendChild(cell);
                    }

                    sheetData.AppendChild(headerRow);

                    foreach (DataRow dsrow in table.Rows)
                    {
                        var newRow = new Row();
                        foreach (String col in columns)
                        {
                            Cell cell = new Cell();
                            cell.DataType = CellValues.String;
                            // Values go through ToString, so DBNull becomes an empty cell and
                            // dates appear in the machine's culture format.
                            cell.CellValue = new CellValue(dsrow[col].ToString());
                            newRow.AppendChild(cell);
                        }

                        sheetData.AppendChild(newRow);
                    }

                }

            }
        }

        /// <summary>
        /// Checks and converts the rows of dt in place and returns the rejected rows. Along the way
        /// it normalises date columns, maps status and user names to ids through extra "_1"
        /// columns, and runs regex validators. Every row gets "deleted", "status" and
        /// "server_identity". On return dt holds only the kept rows, with each mapped column
        /// renamed back to its pattern name.
        /// </summary>
        public static DataTable checkData(List<CooStatusDTO> allstatus, List<cUser> alluser, List<CooStatusMapDTO> allstatusmap, ref DataTable dt, List<CooItemPatternDTO> pats)
        {
            var log = new List<string>();
            var rejected_table = new DataTable();
            // The names are taken before any columns are added, so later checks against colList
            // see only the input's own columns.
            var colList = new List<string>();
            foreach (DataColumn dc in dt.Columns)
            {
                colList.Add(dc.ColumnName);
            }
            dt.Columns.Add("deleted");
            var validators = new Dictionary<CooItemPatternDTO, Regex>();
            // Validators are built only for patterns whose column is present and whose validator
            // is longer than two characters. The Regex constructor throws on an invalid pattern.
            foreach (CooItemPatternDTO pat in pats)
            {
                if (!colList.Contains(pat.pName))
                {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(pat.validator))
                {
                    continue;
                }
                if (pat.validator.Length <= 2)
                {
                    continue;
                }
                validators.Add(pat, new Regex(pat.validator));
            }
            // Needs at least one row. An empty table throws here.
            var row_sample = dt.Rows[0];
            bool status_map_col_exist = false;
            bool user_map_col_exist = false;
            // The first row alone decides whether a column needs mapping. If its value is null, or
            // already an integer for types 2 and 13 or a Guid for type 12, the column is left
            // unmapped for every row.
            foreach (CooItemPatternDTO pat in pats)
            {
                if (colList.Contains(pat.pName))
                {
                    switch (pat.pTypeId)
                    {
                        case 13:
                        case 2:
                            {
                                if (row_sample[pat.pName] == DBNull.Value)
                                {
                                    continue;
                                }
                                if (row_sample[pat.pName].ToString().IsInt())
                                {
                                    continue;
                                }
                                status_map_col_exist = true;
                                dt.Columns.Add(pat.pName + "_1", System.Type.GetType("System.Int32"));
                                break;
                            }
                        case 12:
                            {
                                if (row_sample[pat.pName] == DBNull.Value)
                                {
                                    continue;
                                }
                                if (row_sample[pat.pName].ToString().IsGuid())
                                {
                                    continue;
                                }
                                user_map_col_exist = true;
                                dt.Columns.Add(pat.pName + "_1", System.Type.GetType("System.Guid"));
                                break;
                            }
                    }
                }
            }
            dt.Columns.Add("status", typeof(int));
            dt.Columns.Add("server_identity", typeof(Guid));
            var allstatusdic = new Dictionary<string, int>();
            var alluserdic = new Dictionary<string, Guid>();
            // Both lookup tables are built only when at least one column needs mapping.
            if (status_map_col_exist || user_map_col_exist)
            {
                foreach (CyvaVel.WcfCommon.DTO.cUser user in alluser)
                {
                    // Users are keyed by XingMing. Blank names are skipped, and when names repeat,
                    // the first user wins.
                    if (string.IsNullOrWhiteSpace(user.XingMing))
                    {
                        continue;
                    }
                    if (alluserdic.ContainsKey(user.XingMing))
                    {
                        continue;
                    }
                    alluserdic.Add(user.XingMing, user.UserId.Value);
                }
                foreach (CyvaVel.WcfCommon.DTO.CooItemPatternDTO pat in pats)
                {
                    switch (pat.pTypeId)
                    {
                        case 13:
                        case 2:
                            {
                                // Uses the first status map for the pattern and collects the
                                // statuses in the same group, which includes the case where both
                                // groupIds are null. Keys join the pattern ID and the status name,
                                // for example 7 and "Open" give "7Open". The first status wins on
                                // a duplicate key.
                                CooStatusMapDTO status_map = allstatusmap.Find(x => x.patternId.GetValueOrDefault() == pat.ID && x.patternId.HasValue);
                                if (status_map == null)
                                {
                                    continue;
                                }
                                List<CooStatusDTO> group_statuses = (from x in allstatus where x.groupId.GetValueOrDefault() == status_map.groupId.GetValueOrDefault() && x.groupId.HasValue == status_map.groupId.HasValue select x).ToList();
                                foreach (CooStatusDTO status in group_statuses)
                                {
                                    if (allstatusdic.ContainsKey(pat.ID + status.statusName))
                                    {
                                        continue;
                                    }
                                    allstatusdic.Add(pat.ID + status.statusName, status.ID);
                                }
                                break;
                            }

                    }
                }
            }

            // mapped_cols is re-created for each row below, so it only guards against mapping the
            // same column twice within one row.
            List<string> mapped_cols = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                foreach (var pat in pats)
                {
                    if (!colList.Contains(pat.pName))
                    {
                        continue;
                    }
                    switch (pat.pTypeId)
                    {
                        // A value that fails to parse stays DateTime.MinValue, which is below 1753
                        // and so becomes DBNull. The accepted range is SQL Server's datetime
                        // range, with the upper end excluded.
                        case 6:
                            {
                                if (dr[pat.pName] == DBNull.Value)
                                {
                                    continue;
                                }
                                DateTime date_time = DateTime.MinValue;
                                DateTime.TryParse(dr[pat.pName].ToString(), out date_time);
                                DateTime sql_min_date = new DateTime(1753, 1, 1);
                                DateTime sql_max_date = new DateTime(9999, 12, 31, 23, 59, 59, 997);
                                if (date_time >= sql_min_date && date_time < sql_max_date)
                                {
                                    dr[pat.pName] = date_time;
                                }
                                else
                                {
                                    dr[pat.pName] = DBNull.Value;
                                }
                                break;
                            }
                    }
                }
                bool delete = false;
                mapped_cols = new List<string>();
                foreach (var pat in pats)
                {
                    if (!colList.Contains(pat.pName))
                    {
                        continue;
                    }
                    // When no column needs mapping, this whole pass does nothing.
                    if (!status_map_col_exist && !user_map_col_exist)
                    {
                        continue;
                    }
                    switch (pat.pTypeId)
                    {
                        case 13:
                        case 2:
                            {
                                // mapped_cols stops a column that appears under more than one
                                // pattern from being mapped twice in the same row. It is reset for
                                // every row.
                                if (!dt.Columns.Contains(pat.pName + "_1") || dr[pat.pName] == DBNull.Value || mapped_cols.Contains(pat.pName))
                                {
                                    continue;
                                }
                                mapped_cols.Add(pat.pName);
                                // The key is built in the same way as the keys of allstatusdic,
                                // from the pattern ID and the cell text.
                                var status_key = pat.ID + dr[pat.pName].ToString();
                                if (allstatusdic.ContainsKey(status_key))
                                {
                                    dr[pat.pName + "_1"] = allstatusdic[status_key];
                                }
                                else
                                {
                                    // An unknown status rejects the row and leaves its "_1" cell
                                    // null. A log entry is added only when the input has a
                                    // sessionId column.
                                    delete = true;
                                    if (colList.Contains("sessionId"))
                                    {
                                        log.Add("|" + dr["sessionId"] + "|--" + pat.pName + "unknown status");
                                    }
                                }
                                break;
                            }
                        case 12:
                            {
                                if (!dt.Columns.Contains(pat.pName + "_1") || dr[pat.pName] == DBNull.Value || mapped_cols.Contains(pat.pName))
                                {
                                    continue;
                                }
                                mapped_cols.Add(pat.pName);
                                // User names must match XingMing exactly, including case and
                                // spacing.
                                var user_name = dr[pat.pName].ToString();
                                if (alluserdic.ContainsKey(user_name))
                                {
                                    dr[pat.pName + "_1"] = alluserdic[user_name];
                                }
                                else
                                {
                                    delete = true;
                                    if (colList.Contains("sessionId"))
                                    {
                                        log.Add("|" + dr["sessionId"] + "|" + pat.pName + "unknown user");
                                    }
                                }
                                break;
                            }
                    }
                }
                // Null cells, blank cells and the text "null" in any case skip validation. Any
                // other value rejects the row unless the regex matches somewhere in it.
                foreach (var validator in validators)
                {
                    if (dr[validator.Key.pName] == DBNull.Value)
                    {
                        continue;
                    }
                    if (dr[validator.Key.pName].ToString().ToLower() == "null")
                    {
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(dr[validator.Key.pName].ToString()))
                    {
                        continue;
                    }
                    if (!validator.Value.IsMatch(dr[validator.Key.pName].ToString()))
                    {
                        delete = true;
                        if (colList.Contains("sessionId"))
                        {
                            log.Add("|" + dr["sessionId"] + "|" + validator.Key.pName + "invalid");
                        }
                    }
                }
                // "deleted" was added without a type, so it holds the strings "1" and "0" that the
                // queries below compare against.
                dr["deleted"] = delete ? "1" : "0";
                // Every row, kept or rejected, gets status 1 and its own new server_identity.
                dr["status"] = 1;
                dr["server_identity"] = Guid.NewGuid();
            }
            // CopyToDataTable throws on an empty sequence, hence the guard. With no rejected rows,
            // the returned table stays empty and has no columns.
            var deleted_rows = from x in dt.AsEnumerable()
                                where x.Field<string>("deleted") == "1"
                                select x;
            if (deleted_rows.Count() > 0)
            {
                rejected_table = deleted_rows.CopyToDataTable();
            }

            var kept_rows = from x in dt.AsEnumerable()
                             where x.Field<string>("deleted") == "0"
                             select x;
            if (kept_rows.Count() > 0)
            {
                dt = kept_rows.CopyToDataTable();
            }
            else
            {
                // Clone keeps the columns but no rows, so the later bulk copy still finds every
                // mapped column.
                dt = dt.Clone();
            }
            // The text column is renamed to name_2, and the mapped id column takes the original
            // name. Import's name-based mapping then sends the ids, and drops name_2. The rejected
            // table keeps the original names.
            if (user_map_col_exist)
            {
                foreach (CooItemPatternDTO pat in pats)
                {
                    if (!colList.Contains(pat.pName) || !dt.Columns.Contains(pat.pName + "_1"))
                    {
                        continue;
                    }
                    switch (pat.pTypeId)
                    {
                        case 12:
                            {
                                dt.Columns[pat.pName].ColumnName = pat.pName + "_2";
                                dt.Columns[pat.pName + "_1"].ColumnName = pat.pName;
                                break;
                            }
                    }
                }
            }
            if (status_map_col_exist)
            {
                foreach (CooItemPatternDTO pat in pats)
                {
                    if (!colList.Contains(pat.pName) || !dt.Columns.Contains(pat.pName + "_1"))
                    {
                        continue;
                    }
                    switch (pat.pTypeId)
                    {
                        case 13:
                        case 2:
                            {
                                dt.Columns[pat.pName].ColumnName = pat.pName + "_2";
                                dt.Columns[pat.pName + "_1"].ColumnName = pat.pName;
                                break;
                            }
                    }
                }
            }
            // The rejected table also carries the added "_1", deleted, status and server_identity
            // columns, and all of them appear in the exported error sheet.
            return rejected_table;
        }


    }
}
