// Part of the stand-in for the real billing API server: payments, their log, order HTML and export.
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using Billing.Shared.Payments;

namespace Billing.Server
{
    /// <summary>The filters of the payments list and export, as the client names them.</summary>
    public sealed class PaymentQuery
    {
        public int? OrgId { get; set; }
        public string Tax_number { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
        public short? PaymentState { get; set; }
        public short? PaymentType { get; set; }
        public short? PaymentCategory { get; set; }
        public string DateCreated { get; set; }
        public string DateBank { get; set; }
    }

    /// <summary>Payments: administrators see all of them, the others their organization's.</summary>
    public static class PaymentEndpoints
    {
        /// <summary>The client's export column list (src/Pages/Payments/Payments.razor.cs); exportColumns indexes it.</summary>
        public static readonly string[] Columns =
        [
            "DateCreated", "BankDate", "Tax_number", "Tax_office", "Last_name", "First_name", "Father_name", "Name", "Iban",
            "MobilePhone", "PaymentType", "PaymentState", "Amount", "Remainder", "UserName", "OrganizationId"
        ];

        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("payments/paymentspaged", ([AsParameters] PaymentQuery q, int? page, int? page_size, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    if (!Dates(q)) return Access.Error(400, "Μη έγκυρη ημερομηνία (αναμένεται yyyy-MM-dd).");
                    var all = Filter(store, me, q).ToList();
                    var results = all.Page(page, page_size).Select(p => { var c = Store.Copy(p); c.PaymentLogs = new(); return c; }).ToList();
                    return Results.Ok(new PaymentPagingDto { Count = all.Count, Results = results });
                }
            });

            api.MapGet("payments/export", ([AsParameters] PaymentQuery q, string type, string exportColumns, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    if (!Dates(q)) return Access.Error(400, "Μη έγκυρη ημερομηνία (αναμένεται yyyy-MM-dd).");
                    var chosen = new List<string>();
                    foreach (var part in (exportColumns ?? "").Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        if (!int.TryParse(part, out var i) || i < 0 || i >= Columns.Length)
                            return Access.Error(400, $"Άγνωστη στήλη εξαγωγής «{part}».");
                        if (!chosen.Contains(Columns[i])) chosen.Add(Columns[i]);
                    }
                    if (chosen.Count == 0) chosen.AddRange(Columns);
                    return Exports.File(type, "payments", Filter(store, me, q).ToList(),
                        chosen.Select(c => (c, (Func<PaymentDto, object>)(p => Value(p, c)))).ToList());
                }
            });

            api.MapGet("payments/logs/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var p = Find(store, me, id);
                    return p == null ? Access.NotFound("η πληρωμή") : Results.Ok(p.PaymentLogs.OrderBy(l => l.DateCreated).Select(x => Store.Copy(x)).ToList());
                }
            });

            api.MapGet("payments/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var p = Find(store, me, id);
                    if (p == null) return Access.NotFound("η πληρωμή");
                    var dto = Store.Copy(p);
                    dto.PaymentLogs = dto.PaymentLogs.OrderBy(l => l.DateCreated).ToList();
                    dto.ChildPayments = store.Data.Payments.Where(c => c.Parent_Payment == id).OrderBy(c => c.Id)
                        .Select(c => { var x = Store.Copy(c); x.PaymentLogs = new(); return x; }).ToList();
                    dto.LastChildPayment = dto.ChildPayments.Select(c => c.Id).DefaultIfEmpty(0).Max();
                    return Results.Ok(dto);
                }
            });

            api.MapPost("payments", (PaymentDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var error = Validate(body);
                    if (error != null) return Access.Error(400, error);
                    PaymentDto parent = null;
                    if (body.Parent_Payment != 0)
                    {
                        parent = Find(store, me, body.Parent_Payment);
                        if (parent == null) return Access.NotFound("η αρχική πληρωμή");
                        if (store.Data.Payments.Any(c => c.Parent_Payment == parent.Id))
                            return Access.Error(400, "Έχει ήδη δημιουργηθεί νέα πληρωμή με το υπόλοιπο αυτής της πληρωμής.");
                    }
                    var p = Store.Copy(body);
                    p.Id = Store.NextId(store.Data.Payments, x => x.Id);
                    (p.UserId, p.UserName, p.DateCreated, p.DateBank) = (me.Id, me.UserName, DateTime.UtcNow, DateTime.MinValue);
                    p.OrganizationId = me.IsAdmin ? body.OrganizationId : me.OrganizationId ?? 0;
                    (p.PaymentLogs, p.ChildPayments, p.LastChildPayment) = (new(), new(), 0);
                    p.PaymentDetails ??= new();
                    store.Data.Payments.Add(p);
                    if (parent != null)
                    {
                        AddLog(store, p, $"Δημιουργία Πάγιας από Μερικώς Εκτελεσμένη πληρωμή {parent.Id}", me.UserName);
                        AddLog(store, parent, $"Δημιουργία Πάγιας με το Υπόλοιπο {p.Amount:0.00} (πληρωμή {p.Id})", me.UserName);
                    }
                    else
                    {
                        AddLog(store, p, "Δημιουργία πληρωμής", me.UserName);
                    }
                    return Results.Created($"/api/payments/{p.Id}", Store.Copy(p));
                }
            });

            api.MapPut("payments/{id:int}", (int id, PaymentDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var p = Find(store, me, id);
                    if (p == null) return Access.NotFound("η πληρωμή");
                    if (!CanEdit(me, p)) return Access.Forbidden();
                    var error = Validate(body);
                    if (error != null) return Access.Error(400, error);
                    var oldState = p.PaymentState;
                    (p.Tax_number, p.Tax_office, p.Last_name, p.First_name, p.Father_name, p.Name, p.Identity_number, p.MobilePhone, p.Iban) =
                        (body.Tax_number, body.Tax_office, body.Last_name, body.First_name, body.Father_name, body.Name, body.Identity_number, body.MobilePhone, body.Iban);
                    (p.PaymentType, p.PaymentState, p.PaymentCategory, p.Amount, p.Remainder) =
                        (body.PaymentType, body.PaymentState, body.PaymentCategory, body.Amount, body.Remainder);
                    p.PaymentDetails = Store.Copy(body.PaymentDetails ?? new());
                    p.PaymentHtml = body.PaymentHtml;
                    if (me.IsAdmin) p.OrganizationId = body.OrganizationId;
                    AddLog(store, p, p.PaymentState == oldState ? "Ενημέρωση στοιχείων πληρωμής"
                        : p.PaymentState == PaymentState.STATE_EXECUTED ? "Αποστολή στην Τράπεζα"
                        : $"Αλλαγή κατάστασης: {StateName(oldState)} → {StateName(p.PaymentState)}", me.UserName);
                    return Results.Ok(Store.Copy(p));
                }
            });

            api.MapDelete("payments/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var p = Find(store, me, id);
                    if (p == null) return Access.NotFound("η πληρωμή");
                    if (!CanEdit(me, p)) return Access.Forbidden();
                    // Payments are kept with their log: deleting marks them DELETED.
                    if (p.PaymentState != PaymentState.STATE_DELETED)
                    {
                        p.PaymentState = PaymentState.STATE_DELETED;
                        AddLog(store, p, "Διαγραφή πληρωμής", me.UserName);
                    }
                    return Results.NoContent();
                }
            });

            api.MapPost("payments/html", (PaymentDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync) return Results.Content(OrderHtml(store, me, body), "text/html; charset=utf-8");
            });
        }

        public static string StateName(short code) => Name(PaymentHelper.PaymentStateNames, code);

        private static string Name(string[] names, short code) => code >= 0 && code < names.Length ? names[code] : code.ToString();

        /// <summary>Adds a log line (the DTO's DateCreated, message and user name).</summary>
        public static void AddLog(Store store, PaymentDto p, string message, string userName)
        {
            var id = store.Data.Payments.SelectMany(x => x.PaymentLogs).Select(l => l.Id).DefaultIfEmpty(0).Max() + 1;
            p.PaymentLogs.Add(new PaymentsLogDto { Id = id, PaymentId = p.Id, DateCreated = DateTime.UtcNow, PaymentMessage = message, UserName = userName });
        }

        public static PaymentDto Find(Store store, UserRecord me, int id) =>
            store.Data.Payments.FirstOrDefault(p => p.Id == id && (me.IsAdmin || p.OrganizationId == me.OrganizationId));

        /// <summary>OrganizationId 0: administrators only; otherwise administrators, office administrators and the author.</summary>
        private static bool CanEdit(UserRecord me, PaymentDto p) =>
            p.OrganizationId == 0 ? me.IsAdmin : me.IsAdmin || me.IsOfficeAdmin() || p.UserId == me.Id;

        private static string Validate(PaymentDto p)
        {
            if (string.IsNullOrWhiteSpace(p.Tax_number)) return "Ο ΑΦΜ είναι υποχρεωτικός.";
            if (p.Amount < 0 || p.Remainder < 0) return "Τα ποσά δεν μπορεί να είναι αρνητικά.";
            if (p.PaymentState < 0 || p.PaymentState >= PaymentHelper.PaymentStateNames.Length) return $"Άγνωστη κατάσταση πληρωμής {p.PaymentState}.";
            if (p.PaymentType < 0 || p.PaymentType >= PaymentHelper.PaymentTypeNames.Length) return $"Άγνωστος τύπος πληρωμής {p.PaymentType}.";
            if (p.PaymentCategory < 0 || p.PaymentCategory >= PaymentHelper.PaymentCategoryNames.Length) return $"Άγνωστη κατηγορία πληρωμής {p.PaymentCategory}.";
            return null;
        }

        private static bool Dates(PaymentQuery q) =>
            (string.IsNullOrEmpty(q.DateCreated) || Access.Day(q.DateCreated) != null) && (string.IsNullOrEmpty(q.DateBank) || Access.Day(q.DateBank) != null);

        /// <summary>Every filter the client sends; a negative code means no filter. Newest first.</summary>
        public static IEnumerable<PaymentDto> Filter(Store store, UserRecord me, PaymentQuery q)
        {
            DateTime? created = Access.Day(q.DateCreated), bank = Access.Day(q.DateBank);
            return store.Data.Payments
                .Where(p => me.IsAdmin || p.OrganizationId == me.OrganizationId)
                .Where(p => q.OrgId is not > 0 || p.OrganizationId == q.OrgId)
                .Where(p => p.Tax_number.Starts(q.Tax_number) && (p.Name.Has(q.Name) || p.Last_name.Has(q.Name)) && p.UserName.Has(q.Username))
                .Where(p => q.PaymentState is not >= 0 || p.PaymentState == q.PaymentState)
                .Where(p => q.PaymentType is not >= 0 || p.PaymentType == q.PaymentType)
                .Where(p => q.PaymentCategory is not >= 0 || p.PaymentCategory == q.PaymentCategory)
                .Where(p => created == null || p.DateCreated.Date == created)
                .Where(p => bank == null || (p.DateBank != DateTime.MinValue && p.DateBank.Date == bank))
                .OrderByDescending(p => p.DateCreated).ThenByDescending(p => p.Id);
        }

        private static object Value(PaymentDto p, string column) => column switch
        {
            "DateCreated" => p.DateCreated,
            "BankDate" => p.DateBank == DateTime.MinValue ? null : p.DateBank,
            "Tax_number" => p.Tax_number,
            "Tax_office" => p.Tax_office,
            "Last_name" => p.Last_name,
            "First_name" => p.First_name,
            "Father_name" => p.Father_name,
            "Name" => p.Name,
            "Iban" => p.Iban,
            "MobilePhone" => p.MobilePhone,
            "PaymentType" => Name(PaymentHelper.PaymentTypeNames, p.PaymentType),
            "PaymentState" => StateName(p.PaymentState),
            "Amount" => p.Amount,
            "Remainder" => p.Remainder,
            "UserName" => p.UserName,
            _ => p.OrganizationId
        };

        private static string OrderHtml(Store store, UserRecord me, PaymentDto p)
        {
            var items = p.PaymentDetails?.Items ?? new();
            return "<div class=\"payment-order\"><h2>Εντολή Πληρωμής</h2>"
                + Html.Fields(("Αριθμός Πληρωμής", p.Id == 0 ? "-" : p.Id), ("Ημερομηνία", p.DateCreated == default ? DateTime.UtcNow : p.DateCreated),
                    ("Φορέας", store.OrganizationName(p.OrganizationId != 0 ? p.OrganizationId : me.OrganizationId ?? 0)), ("Τύπος", Name(PaymentHelper.PaymentTypeNames, p.PaymentType)),
                    ("Κατηγορία", Name(PaymentHelper.PaymentCategoryNames, p.PaymentCategory)))
                + "<h3>Στοιχεία Οφειλέτη</h3>"
                + Html.Fields(("ΑΦΜ", p.Tax_number), ("ΔΟΥ", p.Tax_office == 0 ? "" : p.Tax_office), ("Επωνυμία", p.Name), ("Επώνυμο", p.Last_name),
                    ("Όνομα", p.First_name), ("Πατρώνυμο", p.Father_name), ("Αρ. Ταυτότητας", p.Identity_number), ("Κινητό", p.MobilePhone), ("IBAN", p.Iban))
                + "<h3>Υπηρεσίες</h3>"
                + Html.Table(["Κωδικός", "Υπηρεσία", "Ποσό"], items.Select(l => new object[] { l.ServiceCode, OfferEndpoints.ServiceName(store, me, l.ServiceCode), l.Amount }))
                + Html.Fields(("Σύνολο", p.Amount))
                + "</div>";
        }
    }
}
