// Part of the stand-in for the real billing API server: organizations, config, services and price lists.
using Billing.Shared.DataTranferObjects;

namespace Billing.Server
{
    /// <summary>The reference lists: organizations, config values, services (productservices) and price lists.</summary>
    public static class CatalogEndpoints
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("organizations", (Store store) =>
            {
                lock (store.Sync) return Results.Ok(store.Data.Organizations.Select(x => Store.Copy(x)).ToList());
            });

            api.MapGet("config", (Store store) =>
            {
                lock (store.Sync) return Results.Ok(new ConfigDto { Config = new(store.Data.Config) });
            });

            MapServices(api);
            MapPricelists(api);
        }

        /// <summary>System services (OrganizationId 0) are the administrator's; the others their office admins'.</summary>
        private static bool CanEdit(UserRecord me, ProductServiceDto s) =>
            s.OrganizationId == 0 ? me.IsAdmin : me.IsAdmin || (me.IsOfficeAdmin() && me.OrganizationId == s.OrganizationId);

        private static void MapServices(RouteGroupBuilder api)
        {
            api.MapGet("productservices", (bool? getAllServices, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                    return Results.Ok(store.Data.Services
                        .Where(s => (getAllServices == true && me.IsAdmin) || s.OrganizationId == 0 || s.OrganizationId == me.OrganizationId)
                        .OrderBy(s => s.OrganizationId).ThenBy(s => s.ServiceCode).Select(x => Store.Copy(x)).ToList());
            });

            api.MapGet("productservices/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var s = store.Data.Services.FirstOrDefault(x => x.Id == id);
                    return s == null || !(me.IsAdmin || s.OrganizationId == 0 || s.OrganizationId == me.OrganizationId)
                        ? Access.NotFound("η υπηρεσία") : Results.Ok(Store.Copy(s));
                }
            });

            api.MapPost("productservices", (ProductServiceDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var s = Store.Copy(body);
                    s.OrganizationId = me.IsAdmin ? body.OrganizationId : me.OrganizationId ?? 0;
                    if (!CanEdit(me, s)) return Access.Forbidden();
                    var error = Validate(store, s, 0);
                    if (error != null) return Access.Error(400, error);
                    s.Id = Store.NextId(store.Data.Services, x => x.Id);
                    store.Data.Services.Add(s);
                    return Results.Created($"/api/productservices/{s.Id}", Store.Copy(s));
                }
            });

            api.MapPut("productservices/{id:int}", (int id, ProductServiceDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var s = store.Data.Services.FirstOrDefault(x => x.Id == id);
                    if (s == null) return Access.NotFound("η υπηρεσία");
                    if (!CanEdit(me, s)) return Access.Forbidden();
                    if (!me.IsAdmin && (body.AllowPriceChange != s.AllowPriceChange || (!s.AllowPriceChange && body.Price != s.Price)))
                        return Access.Error(400, "Η τιμή αυτής της υπηρεσίας είναι κλειδωμένη από τον διαχειριστή.");
                    var changed = Store.Copy(body);
                    changed.Id = id;
                    changed.OrganizationId = s.OrganizationId;
                    var error = Validate(store, changed, id);
                    if (error != null) return Access.Error(400, error);
                    (s.ServiceCode, s.Name, s.Price, s.AllowPriceChange) = (changed.ServiceCode, changed.Name, changed.Price, changed.AllowPriceChange);
                    return Results.Ok(Store.Copy(s));
                }
            });

            api.MapDelete("productservices/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var s = store.Data.Services.FirstOrDefault(x => x.Id == id);
                    if (s == null) return Access.NotFound("η υπηρεσία");
                    if (!CanEdit(me, s)) return Access.Forbidden();
                    store.Data.Services.Remove(s);
                    return Results.NoContent();
                }
            });
        }

        /// <summary>Code required and unique among the system services and those of the same organization.</summary>
        private static string Validate(Store store, ProductServiceDto s, int id)
        {
            s.ServiceCode = s.ServiceCode?.Trim();
            if (string.IsNullOrEmpty(s.ServiceCode)) return "Ο κωδικός της υπηρεσίας είναι υποχρεωτικός.";
            if (s.Price < 0) return "Η τιμή δεν μπορεί να είναι αρνητική.";
            bool taken = store.Data.Services.Any(x => x.Id != id
                && string.Equals(x.ServiceCode, s.ServiceCode, StringComparison.CurrentCultureIgnoreCase)
                && (x.OrganizationId == s.OrganizationId || x.OrganizationId == 0 || s.OrganizationId == 0));
            return taken ? $"Υπάρχει ήδη υπηρεσία με κωδικό «{s.ServiceCode}»." : null;
        }

        private static void MapPricelists(RouteGroupBuilder api)
        {
            api.MapGet("pricelist", (Store store) =>
            {
                lock (store.Sync) return Results.Ok(store.Data.Pricelists.OrderBy(p => p.Id).Select(x => Store.Copy(x)).ToList());
            });

            api.MapGet("pricelist/{id:int}", (int id, Store store) =>
            {
                lock (store.Sync)
                {
                    var p = store.Data.Pricelists.FirstOrDefault(x => x.Id == id);
                    return p == null ? Access.NotFound("ο τιμοκατάλογος") : Results.Ok(Store.Copy(p));
                }
            });

            api.MapPost("pricelist", (PriceListModel body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    if (!me.IsAnyAdmin()) return Access.Forbidden();
                    if (string.IsNullOrWhiteSpace(body.Name)) return Access.Error(400, "Το όνομα του τιμοκαταλόγου είναι υποχρεωτικό.");
                    var p = Complete(Store.Copy(body));
                    p.Id = Store.NextId(store.Data.Pricelists, x => x.Id);
                    p.UserId = me.Id;
                    p.IsTemplate = me.IsAdmin && body.IsTemplate;
                    store.Data.Pricelists.Add(p);
                    return Results.Created($"/api/pricelist/{p.Id}", Store.Copy(p));
                }
            });

            api.MapPut("pricelist/{id:int}", (int id, PriceListModel body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var i = store.Data.Pricelists.FindIndex(x => x.Id == id);
                    if (i < 0) return Access.NotFound("ο τιμοκατάλογος");
                    if (!me.IsAnyAdmin()) return Access.Forbidden();
                    if (string.IsNullOrWhiteSpace(body.Name)) return Access.Error(400, "Το όνομα του τιμοκαταλόγου είναι υποχρεωτικό.");
                    var old = store.Data.Pricelists[i];
                    var p = Complete(Store.Copy(body));
                    (p.Id, p.UserId) = (id, old.UserId);
                    if (!me.IsAdmin) p.IsTemplate = old.IsTemplate;
                    store.Data.Pricelists[i] = p;
                    return Results.Ok(Store.Copy(p));
                }
            });

            api.MapDelete("pricelist/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var p = store.Data.Pricelists.FirstOrDefault(x => x.Id == id);
                    if (p == null) return Access.NotFound("ο τιμοκατάλογος");
                    if (!me.IsAnyAdmin()) return Access.Forbidden();
                    store.Data.Pricelists.Remove(p);
                    return Results.NoContent();
                }
            });
        }

        /// <summary>Every sub-object of the BillingInfo tree present (the pages dereference them all).</summary>
        private static PriceListModel Complete(PriceListModel p)
        {
            var b = p.BillingInfo ??= new();
            b.Cost ??= new();
            b.Rights ??= new();
            b.Rights.Items ??= new();
            b.GeoSpatial ??= new();
            b.LiveStock ??= new();
            b.LiveStock.Items ??= new();
            b.LiveStock.CattleItems ??= new();
            b.LiveStock.AigoprovataItems ??= new();
            foreach (var o in new[] { b.GeoSpatial.FieldCount ??= new(), b.GeoSpatial.FieldsSize ??= new(), b.GeoSpatial.Stables ??= new(),
                         b.Measures ??= new(), b.Documents ??= new() })
                o.Items ??= new();
            return p;
        }
    }
}
