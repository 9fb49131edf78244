/*
 * Writes new values into cells of an .xlsx template: a JSON list of {ColName, RowIndex, NewValue,
 * TypeId} (the first worksheet; the cell is made when missing, its style kept, a formula in it dropped).
 * Values of number fields (TypeId 3 and 4) go in as numbers, the rest as text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;

namespace zentevio
{
    /// <summary>
    /// Fills cells on the workbook's first sheet from a JSON list, applying the entries in order
    /// and saving the worksheet once at the end. For each entry, the row and cell are found or
    /// created, and the old content is cleared. The new value is then written as a number or as
    /// inline text.
    /// </summary>
    public static class OpenXMLExcelReplace
    {
        private class CellReplace
        {
            public string ColName;
            public uint RowIndex;
            public string NewValue;
            public int TypeId;
        }

        public static void ExcelTemplateReplace(string filePath, string json)
        {
            var items = JsonConvert.DeserializeObject<List<CellReplace>>(json);
            using (var doc = SpreadsheetDocument.Open(dataop.osPath(filePath), true))
            {
                var wbPart = doc.WorkbookPart;
                // Takes the first sheet in workbook order and throws if the workbook has none.
                var sheet = wbPart.Workbook.Descendants<Sheet>().First();
                var ws = ((WorksheetPart)wbPart.GetPartById(sheet.Id)).Worksheet;
                var sheetData = ws.GetFirstChild<SheetData>();
                foreach (var replacement in items)
                {
                    var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == replacement.RowIndex);
                    if (row == null)
                    {
                        row = new Row { RowIndex = replacement.RowIndex };
                        // Inserting after the last row with a smaller index keeps existing rows
                        // ascending. For example, with rows 2 and 5 present, row 4 goes after row
                        // 2.
                        var previousRow = sheetData.Elements<Row>().LastOrDefault(r => r.RowIndex < replacement.RowIndex);
                        if (previousRow == null) sheetData.PrependChild(row); else sheetData.InsertAfter(row, previousRow);
                    }
                    // ColName is concatenated as given, so "b" with row 7 gives "b7", which does
                    // not match an existing "B7".
                    var reference = replacement.ColName + replacement.RowIndex;
                    var cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference == reference);
                    if (cell == null)
                    {
                        cell = new Cell { CellReference = reference };
                        row.Append(cell);
                    }
                    // All three kinds of prior content are removed so that the old formula, value
                    // or inline text cannot remain beside the new value.
                    cell.CellFormula = null;
                    cell.CellValue = null;
                    cell.RemoveAllChildren<InlineString>();
                    decimal number;
                    // With invariant culture and NumberStyles.Number, "1,234.50" parses to 1234.50
                    // and is stored as "1234.50". Text that fails to parse falls through to the
                    // inline-string branch.
                    if ((replacement.TypeId == 3 || replacement.TypeId == 4) && decimal.TryParse(replacement.NewValue, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                    {
                        cell.DataType = CellValues.Number;
                        cell.CellValue = new CellValue(number.ToString(CultureInfo.InvariantCulture));
                        continue;
                    }
                    cell.DataType = CellValues.InlineString;
                    // A null NewValue is written as empty text.
                    cell.Append(new InlineString(new Text(replacement.NewValue ?? string.Empty)));
                }
                ws.Save();
            }
        }
    }
}
