// Part of the stand-in for the real billing API server: farmers' applications and lease contracts.
using Billing.Shared.DataTranferObjects;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FieldDetails = Billing.Shared.DataTranferObjects.MisthotiriaDto.MisthotiriaFieldDetails;

namespace Billing.Server
{
    /// <summary>The filters of the applications list and export, as the client names them.</summary>
    public sealed class ApplicationQuery
    {
        public string Application_status { get; set; }
        public string Name { get; set; }
        public string Last_name { get; set; }
        public string First_name { get; set; }
        public string OrganizationId { get; set; }
        public string Tax_number { get; set; }
        public string Book_number { get; set; }
    }

    /// <summary>Applications (velveren/apps) and the lease contracts built from them (misthotiria).</summary>
    public static class VelverenEndpoints
    {
        public const string DocxType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("velveren/apps", ([AsParameters] ApplicationQuery q, int? page, int? page_size, Store store) =>
            {
                lock (store.Sync)
                {
                    var all = Filter(store, q).ToList();
                    return Results.Ok(new ApplicationOverviewPagingDto
                    {
                        Count = all.Count,
                        Results = all.Page(page, page_size).Select(a => Store.Copy<ApplicationOverviewDto>(a)).ToList()
                    });
                }
            });

            api.MapGet("velveren/apps/export", ([AsParameters] ApplicationQuery q, string type, Store store) =>
            {
                lock (store.Sync)
                {
                    var rows = Filter(store, q).SelectMany(a => a.Summary.RightsDistribution.Distribution.Select(r => (a, r))).ToList();
                    return Exports.File(type, "applications", rows,
                    [
                        ("Id", x => x.a.Id), ("Tax_number", x => x.a.Tax_number), ("Last_name", x => x.a.Last_name),
                        ("First_name", x => x.a.First_name), ("Name", x => x.a.Name), ("Regional_type", x => x.r.Regional_type),
                        ("Quantity_current_year", x => x.r.Quantity_current_year),
                        ("Unit_Year22", x => x.r.Unit_Year22), ("Total_Year22", x => x.r.Total_Year22),
                        ("Unit_Year23", x => x.r.Unit_Year23), ("Total_Year23", x => x.r.Total_Year23),
                        ("Unit_Year24", x => x.r.Unit_Year24), ("Total_Year24", x => x.r.Total_Year24),
                        ("Unit_Year25", x => x.r.Unit_Year25), ("Total_Year25", x => x.r.Total_Year25),
                        ("Unit_Year26", x => x.r.Unit_Year26), ("Total_Year26", x => x.r.Total_Year26)
                    ]);
                }
            });

            // use_cache is accepted and has no effect: the stand-in always answers from its store.
            api.MapGet("velveren/apps/{id}", (string id, bool? use_cache, Store store) =>
            {
                lock (store.Sync)
                {
                    var app = store.FindApplication(id);
                    return app == null ? Access.NotFound("η αίτηση") : Results.Ok(Store.Summary(app));
                }
            });

            api.MapGet("misthotiria/{appId:int}", (int appId, Store store) =>
            {
                lock (store.Sync)
                {
                    var app = store.FindApplication(appId.ToString());
                    if (app == null) return Access.NotFound("η αίτηση");
                    return Results.Ok(new MisthotiriaDto
                    {
                        Id = app.Id.ToString(), Url = $"/misthotiria-create/AppId/{app.Id}", Tax_number = app.Tax_number, Name = app.Name,
                        First_name = app.First_name, Last_name = app.Last_name, Father_name = app.Father_name, CommunityField = app.CommunityField,
                        FieldDetails = app.Parcels.Select(x => Store.Copy(x)).ToList()
                    });
                }
            });

            api.MapPost("misthotiria/html", (MisthotiriaDto body) =>
            {
                var error = Check(body, out var parcels);
                return error ?? Results.Content(ContractHtml(body, parcels), "text/html; charset=utf-8");
            });

            api.MapPost("misthotiria/word", (MisthotiriaDto body) =>
            {
                var error = Check(body, out var parcels);
                return error ?? Results.File(ContractWord(body, parcels), DocxType, $"misthotirio_{body.Tax_number}.docx");
            });
        }

        /// <summary>Status and organization are sent as text: empty, 0 or not a number means no filter.</summary>
        private static IEnumerable<ApplicationRecord> Filter(Store store, ApplicationQuery q)
        {
            int status = int.TryParse(q.Application_status, out var s) ? s : 0, org = int.TryParse(q.OrganizationId, out var o) ? o : 0;
            return store.Data.Applications
                .Where(a => status <= 0 || a.Application_status == status)
                .Where(a => org <= 0 || a.Organization_id == org)
                .Where(a => a.Name.Has(q.Name) && a.Last_name.Starts(q.Last_name) && a.First_name.Starts(q.First_name)
                    && a.Tax_number.Starts(q.Tax_number) && a.Book_number.Starts(q.Book_number))
                .OrderBy(a => a.Id);
        }

        /// <summary>The selected parcels, which must exist and belong to one owner.</summary>
        private static IResult Check(MisthotiriaDto body, out List<FieldDetails> parcels)
        {
            parcels = (body?.FieldDetails ?? new()).Where(f => f.isSelected).ToList();
            if (parcels.Count == 0) return Access.Error(400, "Δεν επιλέχθηκαν αγροτεμάχια για το μισθωτήριο.");
            if (parcels.Select(f => f.Tax_number).Distinct().Count() > 1)
                return Access.Error(400, "Τα επιλεγμένα αγροτεμάχια πρέπει να ανήκουν στον ίδιο εκμισθωτή.");
            return null;
        }

        private static readonly string[] ParcelHeaders = ["Κοινότητα", "Τοπωνύμιο", "Καλλιέργεια", "Έκταση (ha)", "Έναρξη Μίσθωσης", "Λήξη Μίσθωσης", "ΑΤΑΚ"];

        private static object[] ParcelRow(FieldDetails f) =>
            [f.Community, f.Toponimio, f.Cultivation, f.Total_area, f.Rental_start_date, f.Rental_end_date, f.Atak];

        private static (string Label, object Value)[] Holder(MisthotiriaDto m) =>
        [
            ("ΑΦΜ", m.Tax_number), ("Επωνυμία", m.Name), ("Επώνυμο", m.Last_name), ("Όνομα", m.First_name),
            ("Πατρώνυμο", m.Father_name), ("Έδρα Εκμετάλλευσης", m.CommunityField)
        ];

        private static (string Label, object Value)[] Owner(List<FieldDetails> parcels) =>
            [("ΑΦΜ", parcels[0].Tax_number), ("Ονοματεπώνυμο", parcels[0].Full_name)];

        private static string ContractHtml(MisthotiriaDto m, List<FieldDetails> parcels) =>
            "<div class=\"lease\"><h2>Ιδιωτικό Συμφωνητικό Μίσθωσης Αγροτεμαχίων</h2>"
            + $"<p>Αίτηση: {Html.E(m.Id)}</p>"
            + "<h3>Εκμισθωτής</h3>" + Html.Fields(Owner(parcels))
            + "<h3>Μισθωτής</h3>" + Html.Fields(Holder(m))
            + "<h3>Μισθωμένα Αγροτεμάχια</h3>" + Html.Table(ParcelHeaders, parcels.Select(ParcelRow))
            + Html.Fields(("Συνολική Έκταση (ha)", parcels.Sum(f => f.Total_area)))
            + "</div>";

        /// <summary>The same contract as a .docx: headings, label/value paragraphs and a parcels table.</summary>
        private static byte[] ContractWord(MisthotiriaDto m, List<FieldDetails> parcels)
        {
            static Paragraph Text(string text, bool bold = false, string size = null)
            {
                var props = new RunProperties();
                if (bold) props.Append(new Bold());
                if (size != null) props.Append(new FontSize { Val = size });
                return new Paragraph(new Run(props, new Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve }));
            }
            static TableCell Cell(string text, bool bold = false) => new(Text(text, bold));

            var body = new Body();
            body.Append(Text("Ιδιωτικό Συμφωνητικό Μίσθωσης Αγροτεμαχίων", true, "32"));
            body.Append(Text($"Αίτηση: {m.Id}"));
            body.Append(Text("Εκμισθωτής", true, "26"));
            foreach (var (label, value) in Owner(parcels)) body.Append(Text($"{label}: {Html.Text(value)}"));
            body.Append(Text("Μισθωτής", true, "26"));
            foreach (var (label, value) in Holder(m)) body.Append(Text($"{label}: {Html.Text(value)}"));
            body.Append(Text("Μισθωμένα Αγροτεμάχια", true, "26"));

            // The schema's order of children, and the table grid it requires (OpenXmlValidator finds no errors).
            var border = new TableBorders(new TopBorder { Val = BorderValues.Single, Size = 4 }, new LeftBorder { Val = BorderValues.Single, Size = 4 },
                new BottomBorder { Val = BorderValues.Single, Size = 4 }, new RightBorder { Val = BorderValues.Single, Size = 4 },
                new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 }, new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 });
            var table = new Table(new TableProperties(new TableWidth { Type = TableWidthUnitValues.Pct, Width = "5000" }, border),
                new TableGrid(ParcelHeaders.Select(_ => new GridColumn())));
            table.Append(new TableRow(ParcelHeaders.Select(h => Cell(h, true))));
            foreach (var f in parcels) table.Append(new TableRow(ParcelRow(f).Select(v => Cell(Html.Text(v)))));
            body.Append(table);
            body.Append(Text($"Συνολική Έκταση (ha): {Html.Text(parcels.Sum(f => f.Total_area))}"));

            using var stream = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new Document(body);
            }
            return stream.ToArray();
        }
    }
}
