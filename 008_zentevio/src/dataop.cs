using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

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
            Border border2 = new Border();
            LeftBorder leftBorder = new LeftBorder() { Style = BorderStyleValues.Thin };
            Color color = new Color() { Indexed = 64U };
            LeftBorder leftBorder1 = leftBorder;
            leftBorder1.Append(color);

            RightBorder rightBorder = new RightBorder() { Style = BorderStyleValues.Thin };
            Color color1 = new Color() { Indexed = 64U };
            RightBorder rightBorder1 = rightBorder;
            rightBorder1.Append(color1);

            TopBorder topBorder = new TopBorder() { Style = BorderStyleValues.Thin };
            Color color2 = new Color() { Indexed = 64U };
            TopBorder topBorder1 = topBorder;
            topBorder1.Append(color2);

            BottomBorder bottomBorder = new BottomBorder() { Style = BorderStyleValues.Thin };
            Color color3 = new Color() { Indexed = 64U };
            BottomBorder bottomBorder1 = bottomBorder;
            bottomBorder1.Append(color3);

            DiagonalBorder diagonalBorder = new DiagonalBorder();
            border2.Append(leftBorder1);
            border2.Append(rightBorder1);
            border2.Append(topBorder1);
            border2.Append(bottomBorder1);
            border2.Append(diagonalBorder);


            return border2;
        }

        //xlsx 2007
        public static void ExportDataSet2(DataSet ds, string destination, List<string> colors, List<CooItemPatternDTO> pats)
        {
            using (var workbook = SpreadsheetDocument.Create(destination, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                workbook.AddWorkbookPart();
                
                workbook.WorkbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();


                var workbookStylesPart = workbook.WorkbookPart.AddNewPart<WorkbookStylesPart>();
                workbookStylesPart.Stylesheet = new Stylesheet();
                workbookStylesPart.Stylesheet.Fonts = new Fonts();
                workbookStylesPart.Stylesheet.Fonts.Count = 1;
                workbookStylesPart.Stylesheet.Fonts.AppendChild(new Font());
                workbookStylesPart.Stylesheet.Fills = new Fills();
                // Fills 0 and 1 are the two reserved slots of a spreadsheet stylesheet, so custom
                // fills are numbered from 2.
                workbookStylesPart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = new PatternFill() { PatternType = PatternValues.None } });
                workbookStylesPart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = new PatternFill() { PatternType = PatternValues.Gray125 } });

              
                foreach (var ccc in colors)
                {
                    var hexcolor = ccc;
                    var pf = new PatternFill() { PatternType = PatternValues.Solid };
                    pf.ForegroundColor = new ForegroundColor { Rgb = HexBinaryValue.FromString(hexcolor) };
                    pf.BackgroundColor = new BackgroundColor { Indexed = 64 };

                    workbookStylesPart.Stylesheet.Fills.AppendChild(new Fill { PatternFill = pf });
                }
                // The count has to match the fills appended: the two reserved ones plus one per
                // colour.
                workbookStylesPart.Stylesheet.Fills.Count = (uint)(2 + colors.Count);

                workbookStylesPart.Stylesheet.Borders = new Borders();
                workbookStylesPart.Stylesheet.Borders.Count = 2;
                // Border 0 stays empty as the default, so the thin border has to be id 1.
                workbookStylesPart.Stylesheet.Borders.AppendChild(new Border());


                Border b2 = GenerateBorder();
                workbookStylesPart.Stylesheet.Borders.AppendChild(b2);

                workbookStylesPart.Stylesheet.CellStyleFormats = new CellStyleFormats();
                workbookStylesPart.Stylesheet.CellStyleFormats.Count = 1;
                workbookStylesPart.Stylesheet.CellStyleFormats.AppendChild(new CellFormat());
                workbookStylesPart.Stylesheet.CellFormats = new CellFormats();

                //id=0
                workbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat());
                //id=1
                workbookStylesPart.Stylesheet.CellFormats.AppendChild(new CellFormat())
                    .AppendChild(new Alignment() { WrapText = true, Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center }); ;

                int iii=0;
                foreach (var ccc in colors)
                {
                    var hexcolor = ccc;   
                    CellFormat cf = workbookStylesPart.
                        Stylesheet.CellFormats.
                        AppendChild(new CellFormat() {
                            FormatId = 0,
                            FontId = 0,
                            BorderId = 1,
                            FillId = Convert.ToUInt32(iii+2),
                            ApplyFill = true
                        });
                    cf.AppendChild(new Alignment() { WrapText = true, Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center });

                    iii++;
                }

                
                // Format ids 0 and 1 come first, then one format per colour.
                workbookStylesPart.Stylesheet.CellFormats.Count = (uint)(2 + colors.Count);
                workbookStylesPart.Stylesheet.Save();


                Sheets sheets = workbook.WorkbookPart.Workbook.AppendChild(new Sheets());


                foreach (DataTable table in ds.Tables)
                {

                    var worksheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();


                    // The column widths are appended before SheetData because the worksheet schema
                    // expects Columns to come first.
                    Columns columns = new Columns();
                    for (int i = 1; i <= table.Columns.Count; i++)
                    {
                        double kddth = 16; 
                        var lt = pats.FirstOrDefault(
                            (kd) => {
                                // An alias is compared only on the text before its first '['. For
                                // example, "Price [USD]" matches a column named "Price".
                                var xk = kd.alias.Split(new[] { '[' })[0].Trim();
                               return xk == table.Columns[i-1].ColumnName;
                            
                            }
                            );
                            
                        // Columns whose pattern has type 7 get a width of 80 instead of the
                        // default 16.
                        if (lt != null && lt.pTypeId == 7)
                                {
                                    kddth = 80;
                                }
                     
                        columns.Append(CreateColumnData(Convert.ToUInt32(i), Convert.ToUInt32(1 + i), kddth)); //设置列宽
                    }
                    worksheetPart.Worksheet.Append(columns);

                    var sheetData = worksheetPart.Worksheet.AppendChild(new SheetData());


                    Row headerRow = new Row();
                    // Keeps the header order, so each data row is written in the same column
                    // order.
                    List<String> columns2 = new List<string>();
                    foreach (var column in table.Columns)
                    {
                        columns2.Add(((DataColumn)column).ColumnName);
                        Cell cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(((DataColumn)column).ColumnName);
                        cell.StyleIndex = 1;
                       
                        headerRow.AppendChild(cell);

                    }
                    
                 

                    // CustomHeight must be set, or the height of 50 is not applied to the row.
                    headerRow.Height = 50;
                    headerRow.CustomHeight = true;
                    sheetData.AppendChild(headerRow);

                    foreach (DataRow dsrow in table.Rows)
                    {
                        Row newRow = new Row();
                        foreach (String col in columns2)
                        {
                            // A column with no matching pattern is written as text.
                            var lt = pats.FirstOrDefault(
                                    (kd) =>
                                    {
                                        var xk = kd.alias.Split(new[] { '[' })[0].Trim();
                                        return xk== col;

                                    }
                                    );

                            Cell cell = new Cell();
                            string diyzdz = dsrow[col].ToString();

                            uint stleid = 1;

                            cell.StyleIndex = stleid; //需要相同的样式，否则无设置的边框 


                            if (lt == null)
                            {
                                cell.DataType = CellValues.String;
                            }
                            else
                            {
                                // Only pattern types 3, 4 and 16 become number cells. The value is
                                // still the field's ToString result, so it has to be text that
                                // parses as a number.
                                switch (lt.pTypeId)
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

                            cell.CellValue = new CellValue(diyzdz);
                            newRow.AppendChild(cell);
                        }
                        newRow.Height = 50;
                        newRow.CustomHeight = true;
                        sheetData.AppendChild(newRow);
                    }

                    worksheetPart.Worksheet.Save();
                   
                    // The first sheet gets id 1, and each later one gets the current maximum plus
                    // 1, so ids stay unique within the workbook.
                    uint sheetId = 1;
                    if (sheets.Elements<Sheet>().Count() > 0)
                        sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;

                    sheets.AppendChild(new Sheet()
                    {
                        Id = workbook.WorkbookPart.GetIdOfPart(worksheetPart),
                        SheetId = sheetId,
                    
                        Name = table.TableName
                        

                    });
                }
                workbook.WorkbookPart.Workbook.Save(); 
            }
        }

        /// <summary>
        /// Removes rows whose every field is null, empty or whitespace. The same table instance is
        /// changed in place and returned.
        /// </summary>
        public static DataTable ClearEmptyDataTableRow(DataTable dt)
        {
            List<string> cols = new List<string>();

            foreach (DataColumn col in dt.Columns)
            {
                cols.Add(col.ColumnName);
            }

            // Walks backwards so that rows dropped right away by Delete do not shift the indices
            // still to be visited.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dt.Rows[i];
                bool _is = true;
                //check empty cell in row
                foreach (string col in cols)
                {
                    if (!string.IsNullOrWhiteSpace(dr[col].ToString()))
                    {
                        _is = false;
                        break;
                    }
                }
                if (_is)
                    dr.Delete();
            }
            // Commits the deletions, so rows that were only marked deleted leave the Rows
            // collection.
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>
        /// Reads an argument by key. A missing key returns an empty string rather than null, so
        /// callers cannot tell it apart from a stored empty string.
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
