/*
 * Fills a spreadsheet template with one record and its sub-table, working on a copy of the
 * template. ExcelReplaceWrap copies the template to a temp folder and then edits that copy in a
 * fixed order. First it trims the repeatable block to one row per sub-row, shifting later rows,
 * merges and picture anchors up. Next it fills {name} placeholders through OpenXMLExcelReplace and
 * builds merge, text and formula dictionaries from groups of sub-rows. Last it writes those
 * dictionaries into the sheet and inserts pictures. Every Open XML step edits only the first
 * worksheet part, and each step opens and saves the file on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using System.Data;
using Newtonsoft.Json;
using DocumentFormat.OpenXml;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Drawing;
using Drawing = DocumentFormat.OpenXml.Drawing;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace zentevio
{
    /// <summary>
    /// 常用工具包
    /// </summary>
    public class excel
    {
        /// <summary>
        /// When true, the text/formula replacement and the merge insertion log their input
        /// dictionaries and the merge count through tool.LOG.
        /// </summary>
        public static bool dev = false;

        #region excel 替换

        /// <summary>
        /// 移除行，并补全公式
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="startRowIndex"></param>
        /// <param name="endRowIndex"></param>
        /// <param name="dtCount"></param>
        public static void RemoveRowsWrap(string filePath, uint startRowIndex, uint endRowIndex, uint dtCount)
        {
            // Keeps the first dtCount rows of the template block startRowIndex..endRowIndex and
            // deletes the rest, so the block ends up one row per sub-table row. Example: start 5,
            // end 14, dtCount 3 gives a shift of 10 - 3 = 7, and rows 8..14 are deleted. Pictures
            // and merges are moved first, while row numbers still match the unshifted sheet, and
            // the rows themselves are moved last.
            using (var document = SpreadsheetDocument.Open(dataop.osPath(filePath), true))
            {
                var workbookPart = document.WorkbookPart;
                var worksheetPart = workbookPart.WorksheetParts.First();
                var sheetData =
                    worksheetPart.Worksheet.Elements<SheetData>().FirstOrDefault();
                var worksheet = worksheetPart.Worksheet;

                ////移动图片
                ExcelMoveUpImages((int)endRowIndex, (int)(endRowIndex - startRowIndex + 1 - dtCount), worksheetPart);
                ////移动合并单元格
                ExcelMoveUpMergeCells((int)endRowIndex, (int)(endRowIndex - startRowIndex + 1 - dtCount), worksheet);
                ////移动行
                RemoveRangeRows(startRowIndex + dtCount, endRowIndex, sheetData);


                worksheetPart.Worksheet.Save();
            }

        }


        /// <summary>
        /// Turns the sub-table into sheet row ranges, one per group, keyed by the group's first
        /// sheet row. Example: start 5 with groups of 3 and 2 rows gives {5:"5:7", 8:"8:9"}. The
        /// ranges are counted consecutively in first-appearance order, so they line up with the
        /// sheet only when each group's rows are adjacent in the table.
        /// </summary>
        public static Dictionary<int, string> GetGroupList(DataTable dt, int groupPatId, int startRowIndex)
        {
            Dictionary<int, string> groups = new Dictionary<int, string>();
            //将mainDt按指定模块分组
              string groupColumn = "__c" + groupPatId;
            // Pattern id 0 groups by the server_identity column instead of a "__c" column. Either
            // column is read as Guid?, and null values form a group of their own.
            if (groupPatId == 0)
            {
                groupColumn = "server_identity";
            }



            //相同的分组
            var groupRows = from c in (dt.AsEnumerable().GroupBy(c => c.Field<Guid?>(groupColumn)))
                              select new
                              {
                                  groupID = c.Key,
                                  list = c.ToList(),
                              };



            //排序位置
            int currentIndex = startRowIndex;
            //排序字典

            foreach (var group in groupRows)
            {

                // The value is the inclusive "first:last" sheet row span. GetExcelDic later splits
                // it on ':' to build merge ranges such as "C5:C7".
                groups.Add(currentIndex, currentIndex + ":" + (currentIndex + group.list.Count - 1));
                currentIndex = currentIndex + group.list.Count;
            }

            return groups;
        }


        /// <summary>
        /// 替换文本和公式
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="mergeCols"></param>
        /// <param name="txtDic"></param>
        /// <param name="formulaDic"></param>
        public static void ReplaceExcelTxtAndFormula(string filePath, List<string> mergeCols, Dictionary<string, string> txtDic, Dictionary<string, string> formulaDic)
        {

            // Merges are added before the cell loop. Only cells that already exist as elements are
            // given text or formulas, and a key with no matching cell element is ignored.
            using (var document = SpreadsheetDocument.Open(dataop.osPath(filePath), true))
            {
                //取出第一页的sheetdata
                var workbookPart = document.WorkbookPart;
                var worksheetPart = workbookPart.WorksheetParts.First();
                var sheetData =
                    worksheetPart.Worksheet.Elements<SheetData>().FirstOrDefault();
                var worksheet = worksheetPart.Worksheet;
                InsertMergeCells(worksheet, mergeCols);
                if (dev)
                {
                    tool.LOG("txtDic");
                    tool.LOG(txtDic);
                    tool.LOG(formulaDic);
                }
                #region 替换文本
                foreach (Row r in sheetData.Elements<Row>())
                {
                    var cells = r.Descendants<Cell>();
                    foreach (var cell in cells)
                    {
                        // Keys are plain A1 references such as "C5", matched against each cell's
                        // CellReference. A replaced value is always stored as an inline String
                        // type, even when it looks numeric.
                        if (txtDic.ContainsKey(cell.CellReference.InnerText))
                        {
                            cell.CellValue = new CellValue(txtDic[cell.CellReference.InnerText]);
                            cell.DataType =
                              new EnumValue<CellValues>(CellValues.String);
                        }
                        if (formulaDic.ContainsKey(cell.CellReference.InnerText))
                        {
                            // Set through the property, so the formula goes before any value the cell holds.
                            cell.CellFormula = new CellFormula(formulaDic[cell.CellReference.InnerText]);
                        }
                    }


                }

                #endregion




                worksheetPart.Worksheet.Save();

            }


        }

        /// <summary>
        /// Clears every cell whose text holds both '{' and '}' in the first table, by queuing it
        /// with an empty NewValue for OpenXMLExcelReplace. The whole cell text is replaced, not
        /// just the braces.
        /// </summary>
        public static void ReplaceExcelEmptyData(string filePath)
        {
            DataSet ds = dataop.dataSetFromExcel(filePath, false);

            var dt = ds.Tables[0];

            // A one-element array fixes the anonymous element type of the list. The seed is then
            // removed, so the list starts empty but can still take anonymous entries and be
            // serialized to JSON.
            var syncSeed = new[] { new { ColName = "", RowIndex = (uint)0, NewValue = "", TypeId = 0, FieldId = 0 } };

            var syncList = syncSeed.ToList();
            syncList.RemoveAt(0);

            // Columns are named by index into this string, so only the first 26 columns (A to Z)
            // can be addressed, and a wider table makes the indexer throw.
            string columnLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            for (int i = 0; i < dt.Rows.Count; i++)
            {

                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    string cellText = dt.Rows[i][j].ToString();
                    // Row i of the table is taken as sheet row i + 1, so row 0 maps to row 1.
                    if (cellText.Contains("{") && cellText.Contains("}"))
                    {
                        syncList.Add(new
                        {
                            ColName = columnLetters[j].ToString(),
                            RowIndex = (uint)i + 1,
                            NewValue = "",
                            TypeId = 0,
                            FieldId = 0
                        });

                    }



                }


            }

            OpenXMLExcelReplace.ExcelTemplateReplace(filePath, JsonConvert.SerializeObject(syncList));


        }

        /// <summary>
        /// Reads the sheet after the rows have been trimmed and fills {pattern name} placeholders.
        /// Cells outside the sub-table block take values from the first row of the main table. The
        /// first row of the block acts as a template that is repeated down one row per sub-table
        /// row. All changes are collected and written in one OpenXMLExcelReplace call.
        /// </summary>
        public static void ReplaceExcelMainSubData(GETDATA gd, string filePath, uint startRowIndex, DataTable dlist, DataTable subDt)
        {

            #region 替换数据

            //取出填报内容

            var elements = gd.argsDic["elements"] as List<CooPageElementDTO>;
            var pages = gd.argsDic["pages"] as List<CooPageDTO>;
            // The sub page is the first child of the current page whose pageType is not 17. Its
            // patterns supply the placeholders of the sub-table block.
            var subPage = pages.FirstOrDefault(x => x.parentId == gd.page.ID && x.pageType != 17);

            var ds = dataop.dataSetFromExcel(filePath, false);
            var dt = ds.Tables[0];
            //取出模块
            var pats = (from c in gd.pats
                        from d in elements
                        where c.ID == d.patternId && d.pageId == gd.page.ID
                        select new { c, d }).Select(a => a.c).ToList();


            // Pairs each pattern with page elements by patternId. A pattern on several elements of
            // the page shows up more than once, but FirstOrDefault below only ever uses the first.
            var subPats = (from c in gd.pats
                           from d in elements
                           where c.ID == d.patternId && d.pageId == subPage.ID
                           select new { c, d }).Select(a => a.c).ToList();

            var syncSeed = new[] { new { ColName = "", RowIndex = (uint)0, NewValue = "", TypeId = 0, FieldId = 0 } };

            var syncList = syncSeed.ToList();
            syncList.RemoveAt(0);

            string columnLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Skips the sheet rows of the sub-table block, 0-based start-1 up to
                // start-1+subCount, because the second loop fills them. Example: start 5 with 3
                // sub-rows skips table rows 4..6, which are sheet rows 5..7.
                if (i >= startRowIndex - 1 && i < (startRowIndex - 1 + subDt.Rows.Count))
                {
                    continue;
                }
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    string cellText = dt.Rows[i][j].ToString();
                    if (cellText.Contains("{") && cellText.Contains("}"))
                    {
                        //提取模块名
                        var patName = Regex.Match(cellText, "\\{(.+)\\}").Groups[1].Value;
                        // The regex is greedy, so a cell with two placeholders yields the text
                        // from the first '{' to the last '}'. Such a name matches no pattern, and
                        // the cell is left unchanged.
                        var pat = pats.FirstOrDefault(x => x.pName == patName);

                        if (pat != null)
                        {
                            var typeId = pat.pTypeId;
                            // The main value always comes from row 0 of the main table, in the
                            // "__c" column named after the pattern id.
                            var newValue = dlist.Rows[0]["__c" + pat.ID].ToString();
                            // 特殊处理
                            if (typeId == 2)
                            {

                                // Type 2 values hold JSON text, and only the statusName string is
                                // kept, e.g. ..."statusName":"Open"... gives Open. It is then sent
                                // on as type 5, as is the date type 6 below.
                                typeId = 5;
                                newValue = Regex.Match(newValue, "(?<=statusName\":\")([^\"]+)").Value;
                            }
                            if (typeId == 6)
                            {
                                // Convert.ToDateTime throws on text that is not a date, an empty
                                // value included.
                                newValue = Convert.ToDateTime(newValue).ToString("yyyy-MM-dd");
                                typeId = 5;

                            }
                            if (typeId == 7)
                            {
                                // Type 7 values have every <...> tag removed, keeping only the
                                // text between tags.
                                newValue = Regex.Replace(newValue, "<[^>]+>", "");
                            }

                            // Only the {name} part of the cell text is replaced, so fixed text
                            // around it stays. Example: "Total: {Amount}" with value 12 gives
                            // "Total: 12".
                            newValue = Regex.Replace(cellText, "\\{" + Regex.Escape(patName) + "\\}", newValue);

                            //保存替换参数

                            syncList.Add(new
                            {
                                ColName = columnLetters[j].ToString(),
                                RowIndex = (uint)i + 1,
                                NewValue = newValue,
                                TypeId = typeId.Value,
                                FieldId = pat.ID
                            });

                        }
                    }
                }
            }

            #region 补子模块的头部
            // Reads the first row of the block, sheet row startRowIndex. Each placeholder found
            // there is written to every sheet row of the block, one per sub-table row.
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                string cellText = dt.Rows[(int)startRowIndex - 1][j].ToString();
                if (cellText.Contains("{") && cellText.Contains("}"))
                {

                    var patName = Regex.Match(cellText, "\\{(.+)\\}").Groups[1].Value;
                    var pat = subPats.FirstOrDefault(x => x.pName == patName);

                    if (pat != null)
                    {

                        // Sub-row i goes to sheet row startRowIndex + i. Example: start 5 with 3
                        // rows writes rows 5, 6 and 7 in this column.
                        for (int i = 0; i < subDt.Rows.Count; i++)
                        {

                            var typeId = pat.pTypeId;
                            string newValue = subDt.Rows[i]["__c" + pat.ID].ToString();
                            //特殊处理
                            if (typeId == 2)
                            {
                                typeId = 5;
                                newValue = Regex.Match(newValue, "(?<=statusName\":\")([^\"]+)").Value;
                            }
                            if (typeId == 6)
                            {
                                newValue = Convert.ToDateTime(newValue).ToString("yyyy-MM-dd");
                                typeId = 5;

                            }
                            if (typeId == 7)
                            {
                                newValue = Regex.Replace(newValue, "<[^>]+>", "");
                            }

                            newValue = Regex.Replace(cellText, "\\{" + Regex.Escape(patName) + "\\}", newValue);
                            syncList.Add(new
                            {
                                ColName = columnLetters[j].ToString(),
                                RowIndex = (uint)i + startRowIndex,
                                NewValue = newValue,
                                TypeId = typeId.Value,
                                FieldId = pat.ID
                            });

                        }

                    }
                }
            }
            #endregion


            // All placeholders are sent in one serialized list of column letter, 1-based row, new
            // text, type id and pattern id.
            OpenXMLExcelReplace.ExcelTemplateReplace(filePath, JsonConvert.SerializeObject(syncList));

            #endregion
        }

        /// <summary>
        /// 转换字典
        /// </summary>
        /// <param name="subDt"></param>
        /// <param name="startRowIndex"></param>
        /// <param name="groupList"></param>
        /// <param name="mergeTxtColumnMap"></param>
        /// <param name="baseFormula"></param>
        /// <param name="baseSum"></param>
        /// <param name="mergeImageColumnMap"></param>
        /// <param name="imgDic"></param>
        /// <param name="mergeCols"></param>
        /// <param name="txtDic"></param>
        /// <param name="formulaDic"></param>
        public static void GetExcelDic(DataTable subDt, uint startRowIndex, Dictionary<int, string> groupList, string mergeTxtColumnMap, string baseFormula, string baseSum, string mergeImageColumnMap, ref Dictionary<string, string> imgDic, ref List<string> mergeCols, ref Dictionary<string, string> txtDic, ref Dictionary<string, string> formulaDic)
        {

            // Builds the merge, text, image and formula dictionaries without touching the file.
            // The two column maps are comma-separated "columnIndex:patternId" pairs, where the
            // column index is 0-based into A to Z. Empty entries are skipped.
            string columnLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            //根据传过来的dt还原列
            for (int i = 0; i < subDt.Rows.Count; i++)
            {
                // currentIndex is the sheet row of sub-row i. Only rows that begin a group, i.e.
                // that are keys in groupList, produce merges, text or images.
                int currentIndex = i + (int)startRowIndex;

                var dr = subDt.Rows[i];
                // The data of the group's first row stands for the whole group. Example: map
                // "2:41" with group "5:7" merges C5:C7 and takes the value of "__c41" from this
                // row.
                if (groupList.ContainsKey(currentIndex))
                {

                    #region 第一个表格合并
                    //将所有图片列都合并
                    foreach (var col in mergeImageColumnMap.Split(','))
                    {
                        if (!string.IsNullOrWhiteSpace(col))
                        {
                            // The range uses the same column twice with the group's first and last
                            // row. A group of one row gives a range such as "C5:C5".
                            var mergeCol = string.Format("{0}{1}:{0}{2}", columnLetters[Convert.ToInt32(col.Split(':')[0])], groupList[currentIndex].Split(':')[0], groupList[currentIndex].Split(':')[1]);
                            mergeCols.Add(mergeCol);
                            // The image path is the FilePath value found in the cell's JSON text.
                            // It is keyed by the merge range so the image can span the merged
                            // cells. A cell without one adds no image.
                            var imgMatch = Regex.Match(dr["__c" + col.Split(':')[1]].ToString(), "FilePath\"\\s*?:\\s*?\"([^\"]+)");
                            if (imgMatch.Success)
                                imgDic.Add(mergeCol, imgMatch.Groups[1].Value);
                        }
                    }
                    #endregion

                    #region  第二个表格合并

                    //将所有文字列都合并
                    foreach (var col in mergeTxtColumnMap.Split(','))
                    {
                        if (!string.IsNullOrWhiteSpace(col))
                        {
                            // Text columns are merged in the same way as image columns, and the
                            // text goes into the top-left cell of the merge only.
                            var mergeCol = string.Format("{0}{1}:{0}{2}", columnLetters[Convert.ToInt32(col.Split(':')[0])], groupList[currentIndex].Split(':')[0], groupList[currentIndex].Split(':')[1]);
                            mergeCols.Add(mergeCol);

                            // Dictionary.Add throws if the same cell is listed twice, for example
                            // when one column index appears twice in the map.
                            txtDic.Add(string.Format("{0}{1}", columnLetters[Convert.ToInt32(col.Split(':')[0])], currentIndex), dr["__c" + col.Split(':')[1]].ToString());

                        }
                    }


                    #endregion
                }
            }


            #region 自动补充公式

            // baseSum and baseFormula are format strings with {0} for the row. Example: "F{0}" and
            // "D{0}*E{0}" with start 5 and 3 rows give F5=D5*E5, F6=D6*E6 and F7=D7*E7. If either
            // one lacks {0}, the repeated key makes Add throw.
            if (!string.IsNullOrWhiteSpace(baseFormula))
            {
                for (int i = 0; i < subDt.Rows.Count; i++)
                {
                    //自动补充公式
                    formulaDic.Add(string.Format(baseSum, startRowIndex + i), string.Format(baseFormula, startRowIndex + i));
                }

                // Adds a total in the row just after the block. In the example, F8 gets
                // SUM(F5:F7), using the same baseSum column.
                formulaDic.Add(string.Format(baseSum, startRowIndex + subDt.Rows.Count), string.Format("SUM({0}:{1})", string.Format(baseSum, startRowIndex), string.Format(baseSum, startRowIndex + subDt.Rows.Count - 1)));
            }
            #endregion








        }

        /// <summary>
        /// 替换图片
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileServer"></param>
        /// <param name="imgDic"></param>
        public static void ReplaceExcelImage(string filePath, string fileServer, Dictionary<string, string> imgDic)
        {
            // Each key is a merge range such as "C5:C7". Only its first character is used as the
            // column, so one-letter columns are expected.
            string columnLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            foreach (var img in imgDic)
            {

                // Removes the letters to get the row numbers, e.g. "C5:C7" gives ["5","7"], and
                // colIndex of 'C' is 2.
                var rowBounds = Regex.Replace(img.Key, "[a-zA-Z]", "").Split(':');
                int colIndex = columnLetters.IndexOf(img.Key[0]);

                // Forward slashes in the stored path become backslashes before being joined to the
                // file server root. The result is then checked to stay inside that root.
                string imagePath = fileServer + Regex.Replace(img.Value, @"\/", @"\");
                // The picture id is 100 * column + first row, e.g. 205 for C5. Rows go to the
                // anchor 0-based, so C5:C7 covers rows 4..6.
                if (!IsInsideFolder(fileServer, imagePath))
                {
                    throw new ArgumentException("Image path is outside the file server folder: " + img.Value);
                }

                //插入图片
                InsertImage2Excel(filePath, imagePath, (uint)(100 * colIndex + Convert.ToInt32(rowBounds[0])), colIndex, Convert.ToInt32(rowBounds[0]) - 1, colIndex, Convert.ToInt32(rowBounds[1]) - 1);

            }



        }

        /// <summary>
        /// Resolves both paths to absolute form and tests the prefix, ignoring case. Adding a
        /// trailing separator to the root keeps a sibling such as "files2" from passing for
        /// "files". An empty base means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Both paths pass through dataop.osPath before GetFullPath, so they are compared in
            // the same form.
            string root = Path.GetFullPath(dataop.osPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder));
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(dataop.osPath(path)).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 替换excel到tilte文件夹
        /// </summary>
        /// <param name="attRow"></param>
        /// <param name="templateJson"></param>
        /// <param name="itemId"></param>
        /// <param name="gd"></param>
        public static DataTable ExcelReplaceWrap(GETDATA gd, dynamic attRow, dynamic templateJson, int? itemId, ref string message)
        {
            // templateJson supplies the block rows, the grouping pattern, the column maps, the
            // formula strings and the pattern whose main value names the output file.
            string fileServer = gd.getConfig("fileServer");
            var elements = gd.argsDic["elements"] as List<CooPageElementDTO>;
            var pages = gd.argsDic["pages"] as List<CooPageDTO>;
            var subPage = pages.FirstOrDefault(x => x.parentId == gd.page.ID && x.pageType != 17);

            // The template path from the attachment row is joined to the file server root and must
            // resolve inside it.
            string filePath = fileServer + (string)attRow.FilePath;
            if (!IsInsideFolder(fileServer, filePath))
            {
                throw new ArgumentException("Template path is outside the file server folder.");
            }
            uint startRowIndex = (uint)templateJson.startRowIndex;
            uint endRowIndex = (uint)templateJson.endRowIndex;
            int? groupPatId = (int?)templateJson.referPatId;
            string mergeTxtColumnMap = (string)templateJson.mergeTxtColumnMap;
            string baseFormula = (string)templateJson.baseFormula;
            string baseSum = (string)templateJson.baseSum;
            int? fileId = (int?)templateJson.fileId;
            string mergeImageColumnMap = (string)templateJson.mergeImageColumnMap;//模板需要跳过的列


            #region 初始化

            // subFullDic is filled by DetailCooItemFull with one table per sub page, keyed by page
            // id.
            Dictionary<int, DataTable> subFullDic = new Dictionary<int, DataTable>();

            //被提示表格的列表

           DataTable mainDt = new DataTable();
            List<CooItemJoinDTO> joinList = new List<CooItemJoinDTO>();
            // mainDt holds the record itemId, and its first row supplies every main value used
            // later.
            mainDt = gd.DetailCooItemFull(new List<SearchCondition>(), (int)itemId, null, gd.page.ID, out joinList, out subFullDic);
            //生成副本,注意源文件的更改顺序

            if (!subFullDic.ContainsKey(subPage.ID))
            { return new DataTable(); }

            // When the sub page has no table, the method returns an empty table above without
            // copying or changing anything.
            var subDt = subFullDic[subPage.ID];
            // The output goes to a temp folder under the company id. Its name is the main value of
            // the fileId pattern plus the template's extension, e.g. ".xlsx".
            string tempFolder = fileServer + gd.companyId + "\\temp\\";
            string newFilePath = tempFolder + mainDt.Rows[0]["__c" + fileId] + System.Text.RegularExpressions.Regex.Match((string)attRow.FilePath, @"\.[a-zA-Z]+$").Value;
            if (!IsInsideFolder(tempFolder, newFilePath))
            {
                throw new ArgumentException("Generated file path is outside the temp folder.");
            }


            // Any earlier output with the same name is deleted first, because File.Copy without
            // overwrite throws when the target exists.
            if (File.Exists(dataop.osPath(newFilePath)))
                File.Delete(dataop.osPath(newFilePath));


            // Only the copy is edited from here on, and the template file is left as it was.
            File.Copy(dataop.osPath(filePath), dataop.osPath(newFilePath));

            #endregion


            // The order matters. Rows are trimmed first so that the re-read sheet and the row
            // numbers in all later dictionaries match the final layout. Placeholders are then
            // filled, merges, text and formulas are written, and pictures come last. Each step
            // opens and saves the file by itself.
            RemoveRowsWrap(newFilePath, startRowIndex, endRowIndex, (uint)subDt.Rows.Count);

            //替换excel的主、子标题
            ReplaceExcelMainSubData(gd, newFilePath, startRowIndex, mainDt, subDt);

            #region 准备参数
            //将子表格数据按指定模块分组为字典
            var groupList = GetGroupList(subDt, (int)groupPatId, (int)startRowIndex);

            //定义公式的字典和图片字典和需要合并的列索引
            var imgDic = new Dictionary<string, string>();
            var mergeCols = new List<string>();
            var txtDic = new Dictionary<string, string>();
            var formulaDic = new Dictionary<string, string>();

            //将datatable的值与合并字典对选择性的存入文本和图片字典，把需要合并的列存进mergeCols
            GetExcelDic(subDt, startRowIndex, groupList, mergeTxtColumnMap, baseFormula, baseSum, mergeImageColumnMap, ref imgDic, ref mergeCols, ref txtDic, ref formulaDic);

            #endregion

            //处理文本和公式
            ReplaceExcelTxtAndFormula(newFilePath, mergeCols, txtDic, formulaDic);



            //处理图片
            ReplaceExcelImage(newFilePath, fileServer, imgDic);

            // message returns the output path relative to the file server, with forward slashes.
            message = newFilePath.Replace(fileServer, "").Replace(@"\", "/");

            return mainDt;
        }





        /// <summary>
        /// 删除指定index的行
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        public static void RemoveRangeRows(uint startIndex, uint endIndex, SheetData sheetData)
        {
            // Collects the rows before removing them, because removing elements while enumerating
            // Descendants would change the sequence being read.
            var rows = sheetData.Descendants<Row>().Where(r => r.RowIndex >= startIndex && r.RowIndex <= endIndex).ToList();

            foreach (Row r in rows)
            {
                r.Remove();
            }

            // Evaluated after the removal, so it sees only the rows that remain.
            var moveUpRows = sheetData.Descendants<Row>().Where(r => r.RowIndex > endIndex);


            ///把有退行的cell重排
            foreach (Row r in moveUpRows)
            {
                // New index = old - 1 - end + start, i.e. each row moves up by end - start + 1.
                // Example: start 8, end 14 turns row 15 into row 8.
                uint rowIndex = Convert.ToUInt32(r.RowIndex.Value - 1 - endIndex + startIndex);
                foreach (Cell cell in r.Elements<Cell>())
                {

                    var reference = cell.CellReference.Value;
                    // Swaps the row number inside the reference text, e.g. "A15" becomes "A8".
                    // Cell references are changed before the row index, which the Replace still
                    // reads.
                    cell.CellReference = new StringValue(reference.Replace(r.RowIndex.Value.ToString(), rowIndex.ToString()));


                }
                // Formulas that refer to the moved rows are not changed here.
                r.RowIndex = new UInt32Value(rowIndex);
            }

        }


        /// <summary>
        /// 移动图片
        /// </summary>
        /// <param name="endRowIndex"></param>
        /// <param name="removeRowCount"></param>
        /// <param name="worksheetPart"></param>
        public static void ExcelMoveUpImages(int endRowIndex, int removeRowCount, WorksheetPart worksheetPart)
        {
            // A sheet with no drawings part has no pictures to move.
            DrawingsPart drawingsPart = worksheetPart.DrawingsPart;

            if (drawingsPart == null)
            {
                return;
            }

            // Makes the worksheet hold a drawing element that points to the drawings part. It goes
            // before legacyDrawing when that exists, to keep the schema order, and is appended
            // otherwise.
            if (!worksheetPart.Worksheet.ChildElements.OfType<DocumentFormat.OpenXml.Spreadsheet.Drawing>().Any())
            {
                if (worksheetPart.Worksheet.Elements<LegacyDrawing>().Count() > 0)
                {
                    var legacy = worksheetPart.Worksheet.Elements<LegacyDrawing>().First();

                    worksheetPart.Worksheet.InsertBefore(new DocumentFormat.OpenXml.Spreadsheet.Drawing
                    {
                        Id = worksheetPart.GetIdOfPart(drawingsPart)
                    }, legacy);
                }

                else
                {
                    worksheetPart.Worksheet.Append(new DocumentFormat.OpenXml.Spreadsheet.Drawing
                    {
                        Id = worksheetPart.GetIdOfPart(drawingsPart)
                    });
                }
            }

            if (drawingsPart.WorksheetDrawing == null)
            {
                return;
            }

            // Anchor rows are 0-based, so RowId >= endRowIndex means a picture starting after the
            // last deleted sheet row. Example: end 14 with a shift of 7 moves a picture from RowId
            // 14 (sheet row 15) to 7 (sheet row 8). Pictures above stay where they are.
            if (drawingsPart.WorksheetDrawing.Descendants<Xdr.TwoCellAnchor>().Count() > 0)
            {
                foreach (var item in drawingsPart.WorksheetDrawing.Descendants<Xdr.TwoCellAnchor>())
                {
                    //移除区域后的图片上移
                    if (Convert.ToInt32(item.FromMarker.RowId.Text) >= endRowIndex)
                    {
                        // Both ends move by the same count, so the picture keeps its height in
                        // rows. Only two-cell anchors are moved.
                        item.FromMarker.RowId = new Xdr.RowId((Convert.ToInt32(item.FromMarker.RowId.Text) - removeRowCount).ToString());
                        item.ToMarker.RowId = new Xdr.RowId((Convert.ToInt32(item.ToMarker.RowId.Text) - removeRowCount).ToString());
                    }
                }
            }
        }


        /// <summary>
        /// 当复制行时，自动在指定行添加公式
        /// </summary>
        /// <param name="fDic"></param>
        /// <param name="sheetData"></param>
        public static void ExcelAddFormula(Dictionary<string, string> fDic, SheetData sheetData)
        {
            #region 循环向指定的cell添加公式
            // Sets a formula on each existing cell whose A1 reference is a key of fDic, in the
            // same way the formula part of ReplaceExcelTxtAndFormula does.
            foreach (Row r in sheetData.Elements<Row>())
            {
                var cells = r.Descendants<Cell>();
                foreach (var cell in cells)
                {
                    if (fDic.ContainsKey(cell.CellReference.InnerText))
                    {
                        cell.CellFormula = new CellFormula(fDic[cell.CellReference.InnerText]);
                    }
                }

            }
            #endregion
        }


        /// <summary>
        /// 移动合并单元格
        /// </summary>
        /// <param name="endRowIndex"></param>
        /// <param name="removeRowCount"></param>
        /// <param name="ws"></param>
        public static void ExcelMoveUpMergeCells(int endRowIndex, int removeRowCount, Worksheet ws)
        {
            // Merged ranges whose first row is in the removed rows are dropped. Those whose first
            // row is after endRowIndex are shifted, and both ends move by the same count.
            if (ws.Descendants<MergeCells>().Count() > 0)
            {
                // Only the first mergeCells element is processed.
                MergeCells mergeCells = ws.Elements<MergeCells>().First();

                // ToList takes a copy of the list, so merges can be removed inside the loop.
                foreach (MergeCell mergeCell in mergeCells.Elements<MergeCell>().ToList())
                {
                    string reference = mergeCell.Reference.InnerText;
                    var rowBounds = Regex.Replace(reference, "[a-zA-Z]", "").Split(':');
                    // The first-row test covers exactly the deleted sheet rows. Example: end 14
                    // with a shift of 7 drops merges that start on rows 8..14. A merge that starts
                    // above the deleted rows is kept unchanged even if it reaches into them.
                    if (Convert.ToInt32(rowBounds[0]) > endRowIndex - removeRowCount && Convert.ToInt32(rowBounds[0]) <= endRowIndex)
                    {
                        mergeCell.Remove();
                        continue;
                    }
                    //如果合并单元格全在移除区域后
                    if (Convert.ToInt32(rowBounds[0]) <= endRowIndex)
                        continue;
                    // The number before ':' is the first row and the one at the end is the last
                    // row. Example: "B16:D18" with a shift of 7 becomes "B9:D11". A reference
                    // without ':' would only have its end changed.
                    string newReference = Regex.Replace(reference, "\\d+(?=:)", (Convert.ToInt32(rowBounds[0]) - removeRowCount).ToString());
                    newReference = Regex.Replace(newReference, "\\d+$", (Convert.ToInt32(rowBounds[1]) - removeRowCount).ToString());

                    mergeCell.Reference = new StringValue(newReference);

                }
                // A mergeCells element may not be left empty.
                if (!mergeCells.HasChildren)
                    mergeCells.Remove();
            }
        }

        /// <summary>
        /// 插入合并单元格
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="cellRanges"></param>
        public static void InsertMergeCells(Worksheet worksheet, List<string> cellRanges)
        {
            // Logs the number of mergeCells elements and the ranges being added, only in dev mode.
            if (dev)
            {
                tool.LOG("wsMergeCells" + worksheet.Elements<MergeCells>().Count());
                tool.LOG(cellRanges);
            }



            MergeCells mergeCells;
            // Reuses the sheet's mergeCells element when there is one, so new ranges join the
            // existing merges.
            if (worksheet.Elements<MergeCells>().Count() > 0)
            {
                mergeCells = worksheet.Elements<MergeCells>().First();
            }
            else
            {
                // A new mergeCells is placed after the last of these elements that may come before
                // it, checked from the latest to the earliest, and otherwise after sheetData. This
                // keeps the worksheet's schema order.
                mergeCells = new MergeCells();

                // Insert a MergeCells object into the specified position.
                if (worksheet.Elements<CustomSheetView>().Count() > 0)
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<CustomSheetView>().First());
                }
                else if (worksheet.Elements<DataConsolidate>().Count() > 0)
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<DataConsolidate>().First());
                }
                else if (worksheet.Elements<SortState>().Count() > 0)
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SortState>().First());
                }
                else if (worksheet.Elements<AutoFilter>().Count() > 0)
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<AutoFilter>().First());
                }
                else if (worksheet.Elements<Scenarios>().Count() > 0)
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<Scenarios>().First());
                }
                else if (worksheet.Elements<ProtectedRanges>().Count() > 0)
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<ProtectedRanges>().First());
                }
                else if (worksheet.Elements<SheetProtection>().Count() > 0)
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetProtection>().First());
                }
                else if (worksheet.Elements<SheetCalculationProperties>().Count() > 0)
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetCalculationProperties>().First());
                }
                else
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetData>().First());
                }
            }

            // Ranges are appended as given, with no check for duplicates or overlap with existing
            // merges.
            foreach (var cellRange in cellRanges)
            {
                MergeCell mergeCell = new MergeCell()
                {
                    Reference = new StringValue(cellRange)
                };
                mergeCells.Append(mergeCell);
            }
        }





        /// <summary>
        /// Chooses the image part type from the file extension alone.
        /// </summary>
        public static ImagePartType GetImagePartTypeByName(string filename)
        {
            // ".png" in any case gives Png, and every other name, .gif and .bmp included, is
            // stored as Jpeg.
            if (filename.ToLower().EndsWith(".png"))
            {
                return ImagePartType.Png;
            }

            return ImagePartType.Jpeg;
        }


        /// <summary>
        /// Adds one picture to the first worksheet, anchored from column c1, row r1 to column c2,
        /// row r2. Columns and rows are 0-based. id is used as the drawing id and in the name
        /// "Picture id".
        /// </summary>
        public static void InsertImage2Excel(string excelName, string sImagePath, uint id, int c1, int r1, int c2, int r2)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(dataop.osPath(excelName), true))
            {
                var workbookPart = document.WorkbookPart;
                var worksheetPart = workbookPart.WorksheetParts.First();
                var sheetData =
                    worksheetPart.Worksheet.Elements<SheetData>().FirstOrDefault();
                var ws = worksheetPart.Worksheet;

                // Creates a drawings part and the worksheet's drawing element when they are
                // missing, with the same placement rule as ExcelMoveUpImages.
                DrawingsPart drawingsPart = worksheetPart.DrawingsPart;

                if (drawingsPart == null)
                {
                    drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
                }

                if (!ws.ChildElements.OfType<DocumentFormat.OpenXml.Spreadsheet.Drawing>().Any())
                {
                    if (ws.Elements<LegacyDrawing>().Count() > 0)
                    {
                        var legacy = ws.Elements<LegacyDrawing>().First();

                        ws.InsertBefore(new DocumentFormat.OpenXml.Spreadsheet.Drawing
                        {
                            Id = worksheetPart.GetIdOfPart(drawingsPart)
                        }, legacy);
                    }

                    else
                    {
                        ws.Append(new DocumentFormat.OpenXml.Spreadsheet.Drawing
                        {
                            Id = worksheetPart.GetIdOfPart(drawingsPart)
                        });
                    }
                }

                // Add Worksheet Drawing part to Drawing Part.
                if (drawingsPart.WorksheetDrawing == null)
                {
                    // A new part has no root yet, and anchors need a WorksheetDrawing to be
                    // appended to.
                    drawingsPart.WorksheetDrawing = new Xdr.WorksheetDrawing();
                }

                // Each call adds its own image part, even for a file already embedded.
                var imagePart = drawingsPart.AddImagePart(GetImagePartTypeByName(sImagePath));



                // The file is copied into the package by FeedData, and the stream is closed right
                // after.
                using (FileStream stream = new FileStream(dataop.osPath(sImagePath), FileMode.Open))
                {
                    imagePart.FeedData(stream);
                }

                ////nvpPr 
                Xdr.NonVisualDrawingProperties nonVisualDrawingProperties = new Xdr.NonVisualDrawingProperties { Id = id, Name = "Picture " + id, Description = Regex.Match(sImagePath, @"[^\\\/]+$").Value };
                // The picture is locked to its aspect ratio, and the description is the file name
                // after the last slash or backslash.
                Drawing.PictureLocks pictureLocks = new Drawing.PictureLocks { NoChangeAspect = true, NoChangeArrowheads = true };
                Xdr.NonVisualPictureDrawingProperties nonVisualPictureDrawingProperties = new Xdr.NonVisualPictureDrawingProperties { PictureLocks = pictureLocks };
                Xdr.NonVisualPictureProperties nonVisualPictureProperties = new Xdr.NonVisualPictureProperties { NonVisualDrawingProperties = nonVisualDrawingProperties, NonVisualPictureDrawingProperties = nonVisualPictureDrawingProperties };

                ////res
                Drawing.Stretch stretch = new Drawing.Stretch() { FillRectangle = new Drawing.FillRectangle() };
                Xdr.BlipFill blipFill = new Xdr.BlipFill();
                // The blip refers to the image part by its relationship id within the drawings
                // part.
                Drawing.Blip blip = new Drawing.Blip() { Embed = drawingsPart.GetIdOfPart(imagePart), CompressionState = Drawing.BlipCompressionValues.Print };
                blipFill.Blip = blip;
                blipFill.SourceRectangle = new Drawing.SourceRectangle();
                blipFill.Append(stretch);

                Drawing.Transform2D transform2D = new Drawing.Transform2D();
                Drawing.Offset offset = new Drawing.Offset();
                offset.X = 0;
                offset.Y = 0;
                transform2D.Offset = offset;
                // The file is opened again with System.Drawing only to read its pixel size and
                // resolution.
                Bitmap img = new System.Drawing.Bitmap(dataop.osPath(sImagePath));
                var extents = new Drawing.Extents();
                // Size in EMU = pixels × (914400 / dpi), since an inch has 914400 EMU. Example:
                // 200 px at 96 dpi gives 200 × 9525 = 1,905,000. The per-pixel factor is cut to a
                // whole number before multiplying.
                extents.Cx = img.Width * (long)(914400 / img.HorizontalResolution);
                extents.Cy = img.Height * (long)(914400 / img.VerticalResolution);
                img.Dispose();
                transform2D.Extents = extents;

                ////spPr
                Xdr.ShapeProperties shapeProperties = new Xdr.ShapeProperties { BlackWhiteMode = Drawing.BlackWhiteModeValues.Auto };
                shapeProperties.Transform2D = transform2D;
                Drawing.PresetGeometry presetGeometry = new Drawing.PresetGeometry() { Preset = Drawing.ShapeTypeValues.Rectangle };
                presetGeometry.AdjustValueList = new Drawing.AdjustValueList();
                shapeProperties.Append(presetGeometry);
                shapeProperties.Append(new Drawing.NoFill());

                Xdr.Picture picture = new DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture();
                picture.NonVisualPictureProperties = nonVisualPictureProperties;
                picture.BlipFill = blipFill;
                picture.ShapeProperties = shapeProperties;


                ////ext

                Xdr.Position position = new Xdr.Position();
                position.X = 0;
                position.Y = 0;
                Xdr.Extent extent = new Xdr.Extent();
                extent.Cx = extents.Cx;
                extent.Cy = extents.Cy;


                //获取指定列的宽度

                double colWidth = 1;


                // Looks for the column definition whose 1-based Min equals c1 + 1, and keeps the
                // width 1 when there is none.
                var colNode = ws.GetFirstChild<Columns>() ?? new Columns();

                foreach (Column col in colNode)
                {
                    if (col.Min == c1 + 1)
                    {
                        colWidth = col.Width;
                    }
                }
                // Both offsets scale with the column width. Example: width 20 gives 20 × 0.1 ×
                // 914400 = 1,828,800, so the start offset is 91,440 and the end offset is
                // 1,463,040.
                int startColumnOffset = Convert.ToInt32(colWidth * 0.1 * 914400.0 * 0.05);
                int endColumnOffset = Convert.ToInt32(colWidth * 0.1 * 914400.0 * 0.8);

                #region 上移行号大于40的图片
                if (drawingsPart.WorksheetDrawing.Descendants<Xdr.TwoCellAnchor>().Count() > 0)
                {
                    foreach (var item in drawingsPart.WorksheetDrawing.Descendants<Xdr.TwoCellAnchor>())
                    {
                        if (Convert.ToInt32(item.FromMarker.RowId.Text) > 40)
                        {
                            item.FromMarker.RowId = new Xdr.RowId((Convert.ToInt32(item.FromMarker.RowId.Text) - 20).ToString());
                            item.ToMarker.RowId = new Xdr.RowId((Convert.ToInt32(item.ToMarker.RowId.Text) - 20).ToString());
                        }

                    }
                }


                #endregion

                string rowOffsetAdjust = System.String.Empty;

                // A one-row range (r2 == r1) uses the smaller row offset.
                if (r2 - r1 < 1)
                    rowOffsetAdjust = "225";
                else
                    rowOffsetAdjust = "76225";

                // The To marker is on the row after r2 with a negative offset. This puts the
                // bottom edge that far above the top of row r2 + 1, inside the last row of the
                // range.
                Xdr.TwoCellAnchor anchor =
                    drawingsPart.WorksheetDrawing.AppendChild(new Xdr.TwoCellAnchor(
                        new Xdr.FromMarker(
                            new Xdr.ColumnId((c1).ToString()),
                            new Xdr.ColumnOffset(startColumnOffset.ToString()),
                            new Xdr.RowId(r1.ToString()),
                            new Xdr.RowOffset(rowOffsetAdjust)),
                        new Xdr.ToMarker(
                            new Xdr.ColumnId(c2.ToString()),
                            new Xdr.ColumnOffset(endColumnOffset.ToString()),
                            new Xdr.RowId((r2 + 1).ToString()),
                            new Xdr.RowOffset("-" + rowOffsetAdjust)
                    )));
                // The picture and an empty ClientData element follow the two markers inside the
                // anchor.
                anchor.Append(picture);
                anchor.Append(new Xdr.ClientData());
                // The drawing part and the worksheet are both saved before the document is
                // disposed.
                drawingsPart.WorksheetDrawing.Save();
                ws.Save();

            }
        }

        #endregion
    }
}
