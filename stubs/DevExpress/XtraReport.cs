// Stand-in for DevExpress XtraReports' XtraReport (DevExpress.XtraReports.UI): DevExpress is not
// available on these machines. It is a plain renderer: LoadLayout reads Tag and DisplayName from the
// .repx (XML) layout, and each ExportTo* writes the data it was given (DataSource: an
// ObjectDataSource, DataSet, DataTable or list) as plain tables in that format: PDF with the rows as
// text lines, SpreadsheetML for xls, a minimal workbook for xlsx, RTF, MHT/HTML tables, text, CSV,
// PNG. The layout's bands and styling are not drawn. The stream is left open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using DevExpress.DataAccess.ObjectBinding;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        public object Tag { get; set; } = "";

        public string DisplayName { get; set; } = "";

        public object DataSource { get; set; }

        /// <summary>
        /// DevExpress's LoadLayout restores the whole report from the file, including bands,
        /// controls and data bindings. This stub ignores everything except the root's two
        /// attributes, and a missing attribute leaves the current value in place.
        /// </summary>
        public void LoadLayout(string fileName)
        {
            var root = XDocument.Load(fileName).Root;
            var tag = root.Attribute("Tag");
            if (tag != null) Tag = tag.Value;
            var displayName = root.Attribute("DisplayName");
            if (displayName != null) DisplayName = displayName.Value;
        }

        public void ExportToCsv(Stream stream)
        {
            var sb = new StringBuilder();
            foreach (var t in Tables())
            {
                if (sb.Length > 0) sb.Append("\r\n");
                sb.Append(string.Join(",", t.Columns.Select(Csv))).Append("\r\n");
                foreach (var row in t.Rows) sb.Append(string.Join(",", row.Select(v => Csv(Text(v))))).Append("\r\n");
            }
            Write(stream, sb.ToString(), new UTF8Encoding(true));
        }

        public void ExportToText(Stream stream)
        {
            Write(stream, string.Join("\r\n", Lines()), new UTF8Encoding(true));
        }

        public void ExportToHtml(Stream stream)
        {
            Write(stream, Html(), new UTF8Encoding(false));
        }

        public void ExportToMht(Stream stream)
        {
            var body = Convert.ToBase64String(Encoding.UTF8.GetBytes(Html()), Base64FormattingOptions.InsertLineBreaks);
            Write(stream, "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"=_report\"; type=\"text/html\"\r\n\r\n" +
                          "--=_report\r\nContent-Type: text/html; charset=\"utf-8\"\r\nContent-Transfer-Encoding: base64\r\n" +
                          "Content-Location: report.html\r\n\r\n" + body + "\r\n--=_report--\r\n", Encoding.ASCII);
        }

        public void ExportToRtf(Stream stream)
        {
            var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fmodern Courier New;}}\f0\fs18 ");
            foreach (var line in Lines())
            {
                foreach (var c in line)
                {
                    if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                    else if (c < 0x80) sb.Append(c);
                    else sb.Append(@"\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                }
                sb.Append("\\par\r\n");
            }
            Write(stream, sb.Append('}').ToString(), Encoding.ASCII);
        }

        /// <summary>A4 pages of Courier 8pt text lines (WinAnsi; other letters folded to their base letter or '?').</summary>
        public void ExportToPdf(Stream stream)
        {
            // DevExpress embeds the fonts a report uses, so letters outside WinAnsi appear as
            // written. This stub folds them through PdfChar instead.
            const int perLine = 108, perPage = 70;
            var lines = new List<string>();
            foreach (var line in Lines())
            {
                var folded = new string(line.Select(PdfChar).ToArray());
                for (var i = 0; i == 0 || i < folded.Length; i += perLine)
                    lines.Add(folded.Substring(i, Math.Min(perLine, folded.Length - i)));
            }

            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            for (var first = 0; first < lines.Count || kids.Count == 0; first += perPage)
            {
                var content = new StringBuilder("BT /F1 8 Tf 11 TL 36 806 Td\n");
                foreach (var line in lines.Skip(first).Take(perPage))
                    content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            var bytes = pdf.ToString().Select(c => (byte)c).ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The text lines drawn on one PNG.</summary>
        public void ExportToImage(Stream stream)
        {
            var lines = Lines();
            using (var font = new Font(FontFamily.GenericMonospace, 12f, GraphicsUnit.Pixel))
            {
                float width, lineHeight;
                using (var probe = new Bitmap(1, 1))
                using (var g = Graphics.FromImage(probe))
                {
                    width = lines.Select(l => g.MeasureString(l, font).Width).DefaultIfEmpty(0f).Max();
                    lineHeight = font.GetHeight(g);
                }
                using (var bitmap = new Bitmap((int)Math.Ceiling(width) + 20, (int)Math.Ceiling(lineHeight * lines.Count) + 20))
                {
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        for (var i = 0; i < lines.Count; i++) g.DrawString(lines[i], font, Brushes.Black, 10f, 10f + i * lineHeight);
                    }
                    bitmap.Save(stream, ImageFormat.Png);
                }
            }
        }

        /// <summary>An Excel 2003 XML (SpreadsheetML) workbook, one worksheet per table.</summary>
        public void ExportToXls(Stream stream)
        {
            // DevExpress's ExportToXls writes the binary Excel 97-2003 (BIFF8) format. This stub
            // writes SpreadsheetML text, which a reader that expects BIFF8 cannot parse.
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            var tables = SheetTables();
            var names = SheetNames(tables);
            new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""),
                new XElement(ss + "Workbook", new XAttribute(XNamespace.Xmlns + "ss", ss), new XAttribute("xmlns", ss.NamespaceName),
                    tables.Select((t, i) => new XElement(ss + "Worksheet", new XAttribute(ss + "Name", names[i]),
                        new XElement(ss + "Table", SheetRows(t).Select(row => new XElement(ss + "Row",
                            row.Select(v => new XElement(ss + "Cell", new XElement(ss + "Data",
                                new XAttribute(ss + "Type", IsNumber(v) ? "Number" : "String"), CellText(v))))))))))).Save(stream, SaveOptions.DisableFormatting);
        }

        /// <summary>A minimal Office Open XML workbook (inline strings, no styles), one sheet per table.</summary>
        public void ExportToXlsx(Stream stream)
        {
            XNamespace types = "http://schemas.openxmlformats.org/package/2006/content-types";
            XNamespace rels = "http://schemas.openxmlformats.org/package/2006/relationships";
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            var tables = SheetTables();
            var names = SheetNames(tables);
            var sheets = Enumerable.Range(1, tables.Count).ToList();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                Action<string, XElement> add = (path, root) =>
                {
                    using (var entry = zip.CreateEntry(path).Open()) new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(entry, SaveOptions.DisableFormatting);
                };
                add("[Content_Types].xml", new XElement(types + "Types",
                    new XElement(types + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                    new XElement(types + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
                    new XElement(types + "Override", new XAttribute("PartName", "/xl/workbook.xml"), new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml")),
                    sheets.Select(n => new XElement(types + "Override", new XAttribute("PartName", "/xl/worksheets/sheet" + n + ".xml"), new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml")))));
                add("_rels/.rels", new XElement(rels + "Relationships",
                    new XElement(rels + "Relationship", new XAttribute("Id", "rId1"), new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"), new XAttribute("Target", "xl/workbook.xml"))));
                add("xl/workbook.xml", new XElement(main + "workbook", new XAttribute(XNamespace.Xmlns + "r", r),
                    new XElement(main + "sheets", sheets.Select(n => new XElement(main + "sheet", new XAttribute("name", names[n - 1]), new XAttribute("sheetId", n), new XAttribute(r + "id", "rId" + n))))));
                add("xl/_rels/workbook.xml.rels", new XElement(rels + "Relationships",
                    sheets.Select(n => new XElement(rels + "Relationship", new XAttribute("Id", "rId" + n), new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet"), new XAttribute("Target", "worksheets/sheet" + n + ".xml")))));
                foreach (var n in sheets)
                    add("xl/worksheets/sheet" + n + ".xml", new XElement(main + "worksheet", new XElement(main + "sheetData",
                        SheetRows(tables[n - 1]).Select(row => new XElement(main + "row", row.Select(v => IsNumber(v)
                            ? new XElement(main + "c", new XElement(main + "v", CellText(v)))
                            : new XElement(main + "c", new XAttribute("t", "inlineStr"), new XElement(main + "is", new XElement(main + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), CellText(v))))))))));
            }
        }

        private sealed class Table
        {
            public string Name;
            public string[] Columns;
            public List<object[]> Rows;
        }

        private List<Table> Tables()
        {
            var tables = new List<Table>();
            Collect(DataSource, "Table", tables);
            return tables;
        }

        private static void Collect(object source, string name, List<Table> tables)
        {
            var objectSource = source as ObjectDataSource;
            var dataSet = source as DataSet;
            var dataTable = source as DataTable;
            if (source == null) return;
            if (objectSource != null) Collect(objectSource.DataSource, objectSource.Name ?? name, tables);
            else if (dataSet != null) foreach (DataTable t in dataSet.Tables) Collect(t, t.TableName, tables);
            else if (dataTable != null)
                tables.Add(new Table
                {
                    Name = dataTable.TableName,
                    Columns = dataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(),
                    Rows = dataTable.Rows.Cast<DataRow>().Select(row => row.ItemArray).ToList()
                });
            else if (source is IEnumerable && !(source is string))
            {
                var items = ((IEnumerable)source).Cast<object>().ToList();
                var properties = items.Count == 0 ? new PropertyInfo[0]
                    : items[0].GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToArray();
                tables.Add(new Table
                {
                    Name = name,
                    Columns = properties.Select(p => p.Name).ToArray(),
                    Rows = items.Select(item => properties.Select(p => p.GetValue(item, null)).ToArray()).ToList()
                });
            }
            else Collect(new[] { source }, name, tables);
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>Each table as its name, then a header line and one line per row, columns padded to line up.</summary>
        private List<string> Lines()
        {
            var lines = new List<string>();
            foreach (var t in Tables())
            {
                var cells = new List<string[]> { t.Columns };
                cells.AddRange(t.Rows.Select(row => row.Select(v => Text(v).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ')).ToArray()));
                var widths = t.Columns.Select((c, i) => cells.Max(row => row[i].Length)).ToArray();
                if (lines.Count > 0) lines.Add("");
                lines.Add(t.Name);
                lines.AddRange(cells.Select(row => string.Join("  ", row.Select((v, i) => v.PadRight(widths[i]))).TrimEnd()));
            }
            return lines;
        }

        private string Html()
        {
            var sb = new StringBuilder("<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\"><title>")
                .Append(WebUtility.HtmlEncode(DisplayName ?? "")).Append("</title></head><body>\r\n");
            foreach (var t in Tables())
            {
                sb.Append("<h3>").Append(WebUtility.HtmlEncode(t.Name)).Append("</h3>\r\n<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">\r\n<tr>");
                foreach (var c in t.Columns) sb.Append("<th>").Append(WebUtility.HtmlEncode(c)).Append("</th>");
                sb.Append("</tr>\r\n");
                foreach (var row in t.Rows)
                {
                    sb.Append("<tr>");
                    foreach (var v in row) sb.Append("<td>").Append(WebUtility.HtmlEncode(Text(v))).Append("</td>");
                    sb.Append("</tr>\r\n");
                }
                sb.Append("</table>\r\n");
            }
            return sb.Append("</body></html>\r\n").ToString();
        }

        private static string Csv(string s)
        {
            return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        private static void Write(Stream stream, string text, Encoding encoding)
        {
            var bytes = encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>A character as Courier/WinAnsi can show it: Latin-1 as is, others by their base letter (ğ→g, ş→s), else '?'.</summary>
        private static char PdfChar(char c)
        {
            if (c < 0x20) return ' ';
            if (c < 0x7F || (c >= 0xA0 && c <= 0xFF)) return c;
            if (c == '\u0131') return 'i';
            var baseChar = c.ToString().Normalize(NormalizationForm.FormD)[0];
            return baseChar >= 0x20 && baseChar < 0x7F ? baseChar : '?';
        }

        /// <summary>The tables for a workbook, which needs at least one sheet.</summary>
        private List<Table> SheetTables()
        {
            var tables = Tables();
            if (tables.Count == 0) tables.Add(new Table { Name = "Sheet1", Columns = new string[0], Rows = new List<object[]>() });
            return tables;
        }

        private static List<string> SheetNames(List<Table> tables)
        {
            var names = new List<string>();
            foreach (var t in tables)
            {
                var name = new string((t.Name ?? "").Where(c => "[]:*?/\\".IndexOf(c) < 0).ToArray()).Trim('\'');
                if (name.Length > 31) name = name.Substring(0, 31);
                if (name.Length == 0 || names.Contains(name, StringComparer.OrdinalIgnoreCase)) name = "Sheet" + (names.Count + 1);
                names.Add(name);
            }
            return names;
        }

        private static IEnumerable<object[]> SheetRows(Table t)
        {
            return new[] { t.Columns.Cast<object>().ToArray() }.Concat(t.Rows);
        }

        private static bool IsNumber(object value)
        {
            var code = value == null ? TypeCode.Empty : Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        private static string CellText(object value)
        {
            return IsNumber(value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : Text(value);
        }
    }
}
