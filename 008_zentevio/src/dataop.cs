/*
 * Writes each DataTable of a DataSet to its own worksheet in a new xlsx file through the Open XML
 * SDK, and also strips blank rows from a table and reads a named argument with an empty-string
 * default. The export builds the stylesheet first: fixed fills and formats, then one solid fill
 * and one bordered, centered cell format per hex colour. It then turns every table into a
 * worksheet. Column widths and cell data types come from patterns matched to column names by
 * alias. Each worksheet part is saved before its Sheet entry is added, and the workbook is saved
 * last.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;


namespace zentevio
{
    public partial class dataop
    {
        //xlsx  2007
        private static Border GenerateBorder()
        {
            // Each of the four thin sides gets its own Color element. The empty diagonal is
            // appended after them, since the border schema orders left, right, top, bottom, then
            // diagonal.
            Border border = new Border();
            LeftBorder leftBorder = new LeftBorder() { Style = BorderStyleValues.Thin };
            Color leftColor = new Color() { Indexed = 64U };
            leftBorder.Append(leftColor);

            RightBorder rightBorder = new RightBorder() { Style = BorderStyleValues.Thin };
            Color rightColor = new Color() { Indexed = 64U };
            rightBorder.Append(rightColor);

            TopBorder topBorder = new TopBorder() { Style = BorderStyleValues.Thin };
            Color topColor = new Color() { Indexed = 64U };
            topBorder.Append(topColor);

            BottomBorder bottomBorder = new BottomBorder() { Style = BorderStyleValues.Thin };
            Color bottomColor = new Color() { Indexed = 64U };
            bottomBorder.Append(bottomColor);

            DiagonalBorder diagonalBorder = new DiagonalBorder();
            border.Append(leftBorder);
            border.Append(rightBorder);
            border.Append(topBorder);
            border.Append(bottomBorder);
            border.Append(diagonalBorder);


            return border;
        }

        //xlsx 2007
        public static void ExportDataSet2(DataSet ds, string destination, List<string> colors, List<CooItemPatternDTO> pats)
        {
            // The using block disposes the package, which writes it out to destination.
            using (var workbook = SpreadsheetDocument.Create(destination, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                workbook.AddWorkbookPart();
                
                workbook.WorkbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();


                // Fill, border and cell-format indices used later are positions in these lists, so
                // the append order below fixes which StyleIndex means what.
                var workbookStylesPart = workbook.WorkbookPart.AddNewPart<WorkbookStylesPart>();
                workbookStylesPart.Stylesheet = new Stylesheet();
                workbookStylesPart.Stylesheet.Fonts = new Fonts();
                workbookStylesPart.Stylesheet.Fonts.Count = 1;
                workbookStylesPart.Stylesheet.Fonts.AppendChild(new Font());
                workbookStylesPart.Stylesheet.Fills = new Fills();
                // Fill indices 0 and 1 hold the none and gray125 patterns, so the custom colours
                // begin at fill index 2.
                workbookStylesPart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = new PatternFill() { PatternType = PatternValues.None } });
                workbookStylesPart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = new PatternFill() { PatternType = PatternValues.Gray125 } });

              
                foreach (var hexColor in colors)
                {
                    var patternFill = new PatternFill() { PatternType = PatternValues.Solid };
                    // Each entry is parsed as a hex ARGB string, such as "FFFF0000". An entry that
                    // is not valid hex throws here, before any sheet is written.
                    patternFill.ForegroundColor = new ForegroundColor { Rgb = HexBinaryValue.FromString(hexColor) };
                    patternFill.BackgroundColor = new BackgroundColor { Indexed = 64 };

                    workbookStylesPart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = patternFill });
                }
                // The count matches the children appended: with three colours, 2 + 3 = 5 fills.
                workbookStylesPart.Stylesheet.Fills.Count = (uint)(2 + colors.Count);

                workbookStylesPart.Stylesheet.Borders = new Borders();
                workbookStylesPart.Stylesheet.Borders.Count = 2;
                workbookStylesPart.Stylesheet.Borders.AppendChild(new Border());


                Border thinBorder = GenerateBorder();
                workbookStylesPart.Stylesheet.Borders.AppendChild(thinBorder);

                workbookStylesPart.Stylesheet.CellStyleFormats = new CellStyleFormats();
                workbookStylesPart.Stylesheet.CellStyleFormats.Count = 1;
                workbookStylesPart.Stylesheet.CellStyleFormats.AppendChild(new CellFormat());
                // Cell format 0 is the plain default. Format 1 wraps text and centers it both
                // ways, and every header and data cell below uses it.
                workbookStylesPart.Stylesheet.CellFormats = new CellFormats();

                //id=0
                workbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat());
                //id=1
                workbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat())
                    .AppendChild(new Alignment() { WrapText = true, Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center });

                // Colour k maps to fill k+2 and also becomes cell format k+2, because formats 0
                // and 1 come first. For example, the second colour (k = 1) gets fill 3 and format
                // 3, with thin border 1.
                int colorIndex=0;
                foreach (var hexColor in colors)
                {
                    CellFormat cellFormat = workbookStylesPart.
                        Stylesheet.CellFormats.
                        AppendChild(new CellFormat() {
                            FormatId = 0,
                            FontId = 0,
                            BorderId = 1,
                            FillId = Convert.ToUInt32(colorIndex+2),
                            ApplyFill = true
                        });
                    cellFormat.AppendChild(new Alignment() { WrapText = true, Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center });

                    colorIndex++;
                }

                
                // Two fixed formats plus one per colour, matching what was appended above.
                workbookStylesPart.Stylesheet.CellFormats.Count = (uint)(2 + colors.Count);
                workbookStylesPart.Stylesheet.Save();


                // A single Sheets collection is created before the loop, and each table adds one
                // Sheet entry to it.
                Sheets sheets = workbook.WorkbookPart.Workbook.AppendChild(new Sheets());


                foreach (DataTable table in ds.Tables)
                {

                    var worksheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();


                    Columns columns = new Columns();
                    // Spreadsheet columns are numbered from 1, so i-1 is used to reach the
                    // matching DataColumn.
                    for (int i = 1; i <= table.Columns.Count; i++)
                    {
                        double width = 16; 
                        var pat = pats.FirstOrDefault(
                            (candidate) => {
                                // Only the alias text before the first '[' counts, trimmed. So
                                // "Remark [text]" matches a column named "Remark", and the first
                                // matching pattern in pats wins.
                                var aliasName = candidate.alias.Split(new[] { '[' })[0].Trim();
                               return aliasName == table.Columns[i-1].ColumnName;
                            
                            }
                            );
                            
                        // Only pattern type 7 widens a column to 80. Unmatched columns and all
                        // other types keep width 16.
                        if (pat != null && pat.pTypeId == 7)
                                {
                                    width = 80;
                                }
                     
                        columns.Append(CreateColumnData(Convert.ToUInt32(i), Convert.ToUInt32(1 + i), width)); //设置列宽
                    }
                    worksheetPart.Worksheet.Append(columns);

                    var sheetData = worksheetPart.Worksheet.AppendChild(new SheetData());


                    // The header holds the column names as text in format 1. columnNames records
                    // their order so that every data row emits cells in the same sequence.
                    Row headerRow = new Row();
                    List<String> columnNames = new List<string>();
                    foreach (var column in table.Columns)
                    {
                        columnNames.Add(((DataColumn)column).ColumnName);
                        Cell cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(((DataColumn)column).ColumnName);
                        cell.StyleIndex = 1;
                       
                        headerRow.AppendChild(cell);

                    }
                    
                 

                    // Height takes effect only together with CustomHeight. Data rows below use the
                    // same 50.
                    headerRow.Height = 50;
                    headerRow.CustomHeight = true;
                    sheetData.AppendChild(headerRow);

                    foreach (DataRow dataRow in table.Rows)
                    {
                        Row newRow = new Row();
                        foreach (String col in columnNames)
                        {
                            // The pattern lookup runs again for every cell, so its cost grows with
                            // rows times columns times patterns.
                            var pat = pats.FirstOrDefault(
                                    (candidate) =>
                                    {
                                        var aliasName = candidate.alias.Split(new[] { '[' })[0].Trim();
                                        return aliasName== col;

                                    }
                                    );

                            Cell cell = new Cell();
                            // A DBNull value yields an empty string here.
                            string cellText = dataRow[col].ToString();

                            cell.StyleIndex = 1; //需要相同的样式，否则无设置的边框 


                            if (pat == null)
                            {
                                cell.DataType = CellValues.String;
                            }
                            else
                            {
                                // Types 3, 4 and 16 mark the cell as numeric, and the text from
                                // ToString is stored unchanged as the number. Every other type,
                                // like an unmatched column, is written as a string.
                                switch (pat.pTypeId)
                                {
                                    case 4:
                                    case 3:
                                    case 16:
                                            cell.DataType = CellValues.Number;//数字类型
                                        break;
                                    default:
                                        cell.DataType = CellValues.String;
                                        break;
                                }
                            }

                            cell.CellValue = new CellValue(cellText);
                            newRow.AppendChild(cell);
                        }
                        newRow.Height = 50;
                        newRow.CustomHeight = true;
                        sheetData.AppendChild(newRow);
                    }

                    // The worksheet part is saved before the Sheet entry refers to it through its
                    // relationship id.
                    worksheetPart.Worksheet.Save();
                   
                    // The first table gets id 1, and each later one gets the highest existing id
                    // plus one. With ids 1 and 2 already present, the next is 3.
                    uint sheetId = 1;
                    if (sheets.Elements<Sheet>().Count() > 0)
                        sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;

                    // Id links the entry to the worksheet part, and Name shows the table name as
                    // the tab label.
                    sheets.AppendChild(new Sheet()
                    {
                        Id = workbook.WorkbookPart.GetIdOfPart(worksheetPart),
                        SheetId = sheetId,
                    
                        Name = table.TableName
                        

                    });
                }
                // The workbook element is saved only after all Sheet entries exist.
                workbook.WorkbookPart.Workbook.Save(); 
            }
        }

        /// <summary>
        /// Removes, in place, every row whose cells are all null, DBNull, empty or whitespace, and
        /// returns the same table instance. With no columns, every row counts as empty and is
        /// removed.
        /// </summary>
        public static DataTable ClearEmptyDataTableRow(DataTable dt)
        {
            List<string> cols = new List<string>();

            foreach (DataColumn col in dt.Columns)
            {
                cols.Add(col.ColumnName);
            }

            // The loop walks backwards because Delete drops a newly added row from Rows at once.
            // Going forwards would then skip the row that slides into its index.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dt.Rows[i];
                bool isEmpty = true;
                //check empty cell in row
                foreach (string col in cols)
                {
                    // One non-blank cell is enough to keep the row, so the scan stops there.
                    if (!string.IsNullOrWhiteSpace(dr[col].ToString()))
                    {
                        isEmpty = false;
                        break;
                    }
                }
                if (isEmpty)
                    dr.Delete();
            }
            // AcceptChanges purges the rows marked deleted. It also commits every other pending
            // change in the table, so RowState no longer shows earlier edits.
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>
        /// Returns the stored object for key, which may be any type or null. A missing key yields
        /// string.Empty rather than null, so callers cannot tell a missing key from a stored empty
        /// string.
        /// </summary>
        public static object GetKey(GETDATA gd, string key)
        {
            if (!gd.argsDic.ContainsKey(key))
            {
                return string.Empty;
            }
            else
                return gd.argsDic[key];
        }
    }
}
