// Part of the stand-in for the real billing API server: offers, their calculation, HTML and export.
using Billing.Shared.DataTranferObjects;

namespace Billing.Server
{
    /// <summary>Offers: administrators may list every organization's (getAllOffers), the others their own.</summary>
    public static class OfferEndpoints
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("offer", (UserRecord me, Store store) =>
            {
                lock (store.Sync) return Results.Ok(Filter(store, me, me.IsAdmin, null, null, null).Select(x => Store.Copy(x)).ToList());
            });

            api.MapGet("offer/offerpaged", (string tax_number, string name, string username, bool? getAllOffers, int? page, int? page_size,
                UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var all = Filter(store, me, getAllOffers == true && me.IsAdmin, tax_number, name, username).ToList();
                    return Results.Ok(new OfferPagingDto { Count = all.Count, Results = all.Page(page, page_size).Select(x => Store.Copy(x)).ToList() });
                }
            });

            api.MapGet("offer/export", (string type, string tax_number, string name, string username, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    return Exports.File(type, "offers", Filter(store, me, me.IsAdmin, tax_number, name, username).ToList(),
                    [
                        ("Id", o => o.Id), ("Tax_number", o => o.Tax_number), ("Name", o => o.Name), ("Last_name", o => o.Last_name),
                        ("First_name", o => o.First_name), ("Father_name", o => o.Father_name), ("DateCalculated", o => o.DateCalculated),
                        ("UserName", o => o.UserName), ("Organization", o => store.OrganizationName(o.OrganizationId)),
                        ("CalculatedAmount", o => o.CalculatedAmount), ("Amount", o => o.Amount)
                    ]);
                }
            });

            api.MapGet("offer/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var o = Find(store, me, id);
                    return o == null ? Access.NotFound("η προσφορά") : Results.Ok(Store.Copy(o));
                }
            });

            api.MapPost("offer", (OfferDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    if (store.Data.Pricelists.All(p => p.Id != body.PricelistId) || body.ApplicationSummary == null)
                        return Access.Error(400, "Πρέπει να υπολογιστεί πρώτα η προσφορά.");
                    var o = Stamp(store, me, Store.Copy(body));
                    o.Id = Store.NextId(store.Data.Offers, x => x.Id);
                    store.Data.Offers.Add(o);
                    return Results.Created($"/api/offer/{o.Id}", Store.Copy(o));
                }
            });

            api.MapPut("offer/{id:int}", (int id, OfferDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var old = Find(store, me, id);
                    if (old == null) return Access.NotFound("η προσφορά");
                    if (!CanEdit(me, old)) return Access.Forbidden();
                    var o = Store.Copy(body);
                    (o.Id, o.UserId, o.UserName, o.OrganizationId, o.Organization) = (id, old.UserId, old.UserName, old.OrganizationId, old.Organization);
                    o.OfferDetails ??= new();
                    o.ApplicationSummary ??= old.ApplicationSummary;
                    store.Data.Offers[store.Data.Offers.IndexOf(old)] = o;
                    return Results.Ok(Store.Copy(o));
                }
            });

            api.MapDelete("offer/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var o = Find(store, me, id);
                    if (o == null) return Access.NotFound("η προσφορά");
                    if (!CanEdit(me, o)) return Access.Forbidden();
                    store.Data.Offers.Remove(o);
                    return Results.NoContent();
                }
            });

            api.MapPost("offer/calculate", (OfferDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var list = store.Data.Pricelists.FirstOrDefault(p => p.Id == body.PricelistId);
                    if (list == null) return Access.Error(400, "Επιλέξτε τιμοκατάλογο.");
                    if (body.ApplicationSummary == null) return Access.Error(400, "Η προσφορά δεν έχει δεδομένα αίτησης.");
                    var o = Stamp(store, me, Store.Copy(body));
                    o.CalculatedAmount = Calculate(list, o.ApplicationSummary, store.FindApplication(o.ApplicationSummary.Id));
                    o.DateCalculated = DateTime.UtcNow;
                    return Results.Ok(o);
                }
            });

            api.MapPost("offer/html", (OfferDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync) return Results.Content(OfferHtml(store, me, body), "text/html; charset=utf-8");
            });
        }

        /// <summary>
        /// The stand-in's pricing rule (the real server's rule is not known). Each enabled block of the
        /// price list takes its quantity from the application; the band with Start &lt; quantity &lt;= End
        /// gives the price, times the quantity when the block is priced per unit. Rights with UsePercent
        /// cost Percent % of the rights' total value, otherwise the band of that value. The basic cost is
        /// added, then the sum is held between the minimum and maximum in use. Field, cattle and sheep/goat
        /// counts are not in the summary: they come from the stored application (0 when it is unknown).
        /// </summary>
        public static decimal Calculate(PriceListModel list, ApplicationSummaryDto s, ApplicationRecord app)
        {
            static decimal Band(BillingOptionalItem block, decimal quantity) =>
                block is { IsEnabled: true } ? Price(block.Items, quantity, block.IsUnitValue) : 0;
            static decimal Price(List<BillingItem> bands, decimal quantity, bool perUnit)
            {
                var band = bands?.FirstOrDefault(b => b.Start < quantity && quantity <= b.End);
                return band == null ? 0 : perUnit ? band.Value * quantity : band.Value;
            }

            var b = list.BillingInfo ?? new BillingInfo();
            var geo = b.GeoSpatial ?? new();
            var live = b.LiveStock ?? new();
            var rights = b.Rights ?? new();
            var cost = b.Cost ?? new();

            decimal sum = Band(geo.FieldCount, app?.FieldsCount ?? 0)
                + Band(geo.FieldsSize, s.FieldsTotalArea)
                + Band(geo.Stables, s.StablesCount)
                + Band(b.Measures, s.MeasuresCount)
                + Band(b.Documents, s.DocumentsCount);
            if (live.UseWithoutMMZ && s.NonMMZCount > 0) sum += live.WithoutMMZValue;
            if (live.IsEnabled) sum += Price(live.Items, s.MMZCount, false);
            if (live.WithCattle) sum += Price(live.CattleItems, app?.CattleCount ?? 0, live.CattleIsUnitValue);
            if (live.WithAigoprovata) sum += Price(live.AigoprovataItems, app?.SheepGoatsCount ?? 0, live.AigoprovataIsUnitValue);
            sum += rights.UsePercent ? s.RightsValue * rights.Percent / 100 : Price(rights.Items, s.RightsValue, false);

            if (cost.UseBasicCost) sum += cost.BasicCost;
            if (cost.UseMinCost) sum = Math.Max(sum, cost.MinCost);
            if (cost.UseMaxCost) sum = Math.Min(sum, cost.MaxCost);
            return Math.Round(sum, 2, MidpointRounding.AwayFromZero);
        }

        private static IEnumerable<OfferDto> Filter(Store store, UserRecord me, bool all, string taxNumber, string name, string userName) =>
            store.Data.Offers
                .Where(o => all || o.OrganizationId == me.OrganizationId)
                .Where(o => o.Tax_number.Starts(taxNumber) && (o.Name.Has(name) || o.Last_name.Has(name)) && o.UserName.Has(userName))
                .OrderByDescending(o => o.DateCalculated).ThenByDescending(o => o.Id);

        private static OfferDto Find(Store store, UserRecord me, int id) =>
            store.Data.Offers.FirstOrDefault(o => o.Id == id && (me.IsAdmin || o.OrganizationId == me.OrganizationId));

        /// <summary>Administrators, the organization's office administrators, and the offer's author.</summary>
        private static bool CanEdit(UserRecord me, OfferDto o) =>
            me.IsAdmin || o.UserId == me.Id || (me.IsOfficeAdmin() && o.OrganizationId == me.OrganizationId);

        /// <summary>Sets the author, the organization and the holder's fields (from the stored application when known).</summary>
        private static OfferDto Stamp(Store store, UserRecord me, OfferDto o)
        {
            (o.UserId, o.UserName) = (me.Id, me.UserName);
            o.OrganizationId = me.OrganizationId;
            o.Organization = store.OrganizationName(me.OrganizationId);
            o.OfferDetails ??= new();
            var s = o.ApplicationSummary;
            var app = store.FindApplication(s.Id);
            o.Tax_number = app?.Tax_number ?? s.Tax_number;
            o.Name = app?.Name ?? s.Name;
            o.Last_name = app?.Last_name ?? s.Last_name;
            o.First_name = app?.First_name ?? s.First_name;
            o.Father_name = app?.Father_name ?? o.Father_name;
            o.Identity_number = app?.Identity_number ?? o.Identity_number;
            if (o.DateCalculated == default) o.DateCalculated = DateTime.UtcNow;
            return o;
        }

        /// <summary>Name of a service code as the caller sees it.</summary>
        public static string ServiceName(Store store, UserRecord me, string code) =>
            store.Data.Services.Where(s => s.ServiceCode == code && (s.OrganizationId == 0 || s.OrganizationId == me.OrganizationId))
                .Select(s => s.Name).FirstOrDefault() ?? "";

        private static string OfferHtml(Store store, UserRecord me, OfferDto o)
        {
            var s = o.ApplicationSummary ?? new();
            var items = o.OfferDetails?.Items ?? new();
            return "<div class=\"offer\"><h2>Προσφορά Παροχής Υπηρεσιών</h2>"
                + Html.Fields(("Αριθμός Προσφοράς", o.Id == 0 ? "-" : o.Id), ("Ημερομηνία", o.DateCalculated == default ? DateTime.UtcNow : o.DateCalculated),
                    ("Φορέας", store.OrganizationName(o.OrganizationId ?? me.OrganizationId)))
                + "<h3>Στοιχεία Δικαιούχου</h3>"
                + Html.Fields(("ΑΦΜ", o.Tax_number ?? s.Tax_number), ("Επωνυμία", o.Name ?? s.Name), ("Επώνυμο", o.Last_name ?? s.Last_name),
                    ("Όνομα", o.First_name ?? s.First_name), ("Πατρώνυμο", o.Father_name), ("Αρ. Ταυτότητας", o.Identity_number))
                + "<h3>Δεδομένα Αίτησης</h3>"
                + Html.Fields(("Αίτηση", s.Id), ("Συνολική Έκταση (ha)", s.FieldsTotalArea), ("Καλλιεργούμενη Έκταση (ha)", s.FieldsTotalCultivationArea),
                    ("Αξία Δικαιωμάτων", s.RightsValue), ("Πλήθος Δικαιωμάτων", s.RightsQuantity), ("ΜΜΖ", s.MMZCount))
                + "<h3>Υπηρεσίες</h3>"
                + Html.Table(["Κωδικός", "Υπηρεσία", "Τιμή Καταλόγου", "Έκπτωση %", "Ποσό"],
                    items.Select(l => new object[] { l.ServiceCode, ServiceName(store, me, l.ServiceCode), l.CalculatedAmount, l.Discount, l.Amount }))
                + Html.Fields(("Υπολογισμένο Ποσό", o.CalculatedAmount), ("Σύνολο", o.Amount))
                + "</div>";
        }
    }
}
