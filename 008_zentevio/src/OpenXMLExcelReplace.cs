/*
 * Writes new values into cells of an .xlsx template: a JSON list of {ColName, RowIndex, NewValue}
 * (the first worksheet; the cell is made when missing). The template fill around it is issue 12.
 */
using System.Collections.Generic;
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
        }

        public static void ExcelTemplateReplace(string filePath, string json)
        {
            var items = JsonConvert.DeserializeObject<List<CellReplace>>(json);
            using (var doc = SpreadsheetDocument.Open(filePath, true))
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
                    cell.DataType = CellValues.InlineString;
                    cell.CellValue = null;
                    cell.RemoveAllChildren<InlineString>();
                    cell.Append(new InlineString(new Text(it.NewValue ?? string.Empty)));
                }
                ws.Save();
            }
        }
    }
}
