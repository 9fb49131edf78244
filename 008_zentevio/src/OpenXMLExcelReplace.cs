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
                var sheet = wbPart.Workbook.Descendants<Sheet>().First();
                var ws = ((WorksheetPart)wbPart.GetPartById(sheet.Id)).Worksheet;
                var sheetData = ws.GetFirstChild<SheetData>();
                foreach (var it in items)
                {
                    var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == it.RowIndex);
                    if (row == null)
                    {
                        row = new Row { RowIndex = it.RowIndex };
                        var after = sheetData.Elements<Row>().LastOrDefault(r => r.RowIndex < it.RowIndex);
                        if (after == null) sheetData.PrependChild(row); else sheetData.InsertAfter(row, after);
                    }
                    var reference = it.ColName + it.RowIndex;
                    var cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference == reference);
                    if (cell == null)
                    {
                        cell = new Cell { CellReference = reference };
                        row.Append(cell);
                    }
                    cell.CellFormula = null;
                    cell.CellValue = null;
                    cell.RemoveAllChildren<InlineString>();
                    decimal number;
                    if ((it.TypeId == 3 || it.TypeId == 4) && decimal.TryParse(it.NewValue, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                    {
                        cell.DataType = CellValues.Number;
                        cell.CellValue = new CellValue(number.ToString(CultureInfo.InvariantCulture));
                        continue;
                    }
                    cell.DataType = CellValues.InlineString;
                    cell.Append(new InlineString(new Text(it.NewValue ?? string.Empty)));
                }
                ws.Save();
            }
        }
    }
}
