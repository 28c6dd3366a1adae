// Part of the stand-in for the real billing API server: export files (xlsx, csv) and HTML pieces.
using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using MiniExcelLibs;

namespace Billing.Server
{
    /// <summary>Writes rows as an .xlsx (type "excel") or a CSV text (type "csv"), each with a header row.</summary>
    public static class Exports
    {
        public const string XlsxType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        /// <summary>The items as rows of the given columns (the header row is written even when there are none).</summary>
        public static IResult File<T>(string type, string name, IEnumerable<T> items, IReadOnlyList<(string Name, Func<T, object> Value)> columnsOf)
        {
            var columns = columnsOf.Select(c => c.Name).ToList();
            var list = items.Select(i => columnsOf.ToDictionary(c => c.Name, c => c.Value(i))).ToList();
            switch (type?.ToLowerInvariant())
            {
                case "excel":
                case "xlsx":
                    var table = new DataTable("Sheet1");
                    foreach (var c in columns)
                        table.Columns.Add(c, list.Select(r => r.GetValueOrDefault(c)).FirstOrDefault(v => v != null)?.GetType() ?? typeof(string));
                    foreach (var r in list)
                        table.Rows.Add(columns.Select(c => r.GetValueOrDefault(c) ?? DBNull.Value).ToArray());
                    using (var stream = new MemoryStream())
                    {
                        stream.SaveAs(table, excelType: ExcelType.XLSX);
                        return Results.File(stream.ToArray(), XlsxType, name + ".xlsx");
                    }
                case "csv":
                    var csv = new StringBuilder();
                    csv.AppendLine(string.Join(';', columns.Select(Cell)));
                    foreach (var r in list)
                        csv.AppendLine(string.Join(';', columns.Select(c => Cell(r.GetValueOrDefault(c)))));
                    return Results.File(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(csv.ToString())).ToArray(),
                        "text/csv; charset=utf-8", name + ".csv");
                default:
                    return Access.Error(400, $"Άγνωστος τύπος αρχείου «{type}» (excel ή csv).");
            }
        }

        /// <summary>One CSV field, invariant numbers and dates, quoted when it holds ; " or a line break.</summary>
        private static string Cell(object value)
        {
            var text = value switch
            {
                null => "",
                DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd") : d.ToString("yyyy-MM-dd HH:mm"),
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString()
            };
            return text.IndexOfAny([';', '"', '\n', '\r']) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
        }
    }

    /// <summary>Small HTML-encoded building blocks for the printable fragments.</summary>
    public static class Html
    {
        private static readonly NumberFormatInfo Greek = new() { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };

        /// <summary>Display text: amounts as 1.234,50, dates as dd/MM/yyyy.</summary>
        public static string Text(object value) => value switch
        {
            null => "",
            decimal m => m.ToString("#,##0.00", Greek),
            DateTime d => d.ToString("dd/MM/yyyy"),
            _ => value.ToString()
        };

        public static string E(object value) => WebUtility.HtmlEncode(Text(value));

        /// <summary>A two-column table of label / value rows.</summary>
        public static string Fields(params (string Label, object Value)[] rows) =>
            "<table class=\"fields\">" + string.Concat(rows.Select(r => $"<tr><th>{E(r.Label)}</th><td>{E(r.Value)}</td></tr>")) + "</table>";

        /// <summary>A table with a header row and data rows.</summary>
        public static string Table(IEnumerable<string> headers, IEnumerable<IEnumerable<object>> rows) =>
            "<table class=\"lines\"><thead><tr>" + string.Concat(headers.Select(h => $"<th>{E(h)}</th>")) + "</tr></thead><tbody>"
            + string.Concat(rows.Select(r => "<tr>" + string.Concat(r.Select(v => $"<td>{E(v)}</td>")) + "</tr>")) + "</tbody></table>";
    }
}
