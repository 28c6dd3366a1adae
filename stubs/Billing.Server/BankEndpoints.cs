// Part of the stand-in for the real billing API server: the bank's SQL script and its CSV answer.
using System.Globalization;
using System.Text;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using Billing.Shared.Payments;

namespace Billing.Server
{
    /// <summary>Bank exchange: pending payments out as SQL, the bank's results in as CSV.</summary>
    public static class BankEndpoints
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("bank/sql", (UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var pending = store.Data.Payments
                        .Where(p => p.PaymentState == PaymentState.STATE_EXECUTED && (me.IsAdmin || p.OrganizationId == me.OrganizationId))
                        .OrderBy(p => p.Id).ToList();
                    return Results.Text(Sql(pending), "text/plain; charset=utf-8");
                }
            });

            api.MapPost("bank/csv", async (HttpRequest request, UserRecord me, Store store) =>
            {
                if (!request.HasFormContentType) return Access.Error(400, "Αναμένεται αρχείο (multipart/form-data).");
                var file = (await request.ReadFormAsync()).Files.GetFile("content");
                if (file == null) return Access.Error(400, "Λείπει το αρχείο CSV (πεδίο «content»).");
                string text;
                using (var reader = new StreamReader(file.OpenReadStream(), Encoding.UTF8))
                    text = await reader.ReadToEndAsync();
                lock (store.Sync) return Results.Ok(Apply(store, me, text));
            }).DisableAntiforgery();
        }

        /// <summary>
        /// One PREPARE with $1.. parameters, then one EXECUTE per pending payment with its values as
        /// literal arguments (strings quoted, single quotes doubled).
        /// </summary>
        public static string Sql(IReadOnlyList<PaymentDto> pending)
        {
            var sql = new StringBuilder()
                .AppendLine($"-- Billing: πληρωμές προς την τράπεζα ({pending.Count}), {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC")
                .AppendLine("PREPARE billing_payment (integer, varchar, integer, varchar, varchar, varchar, varchar, varchar, smallint, smallint, numeric, date) AS")
                .AppendLine("    INSERT INTO bank_payments (payment_id, tax_number, tax_office, name, last_name, first_name, father_name, iban, payment_type, payment_category, amount, date_created)")
                .AppendLine("    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12);");
            foreach (var p in pending)
            {
                var args = new[]
                {
                    p.Id.ToString(CultureInfo.InvariantCulture), Quote(p.Tax_number), p.Tax_office.ToString(CultureInfo.InvariantCulture),
                    Quote(p.Name), Quote(p.Last_name), Quote(p.First_name), Quote(p.Father_name), Quote(p.Iban),
                    p.PaymentType.ToString(CultureInfo.InvariantCulture), p.PaymentCategory.ToString(CultureInfo.InvariantCulture),
                    p.Amount.ToString("0.00", CultureInfo.InvariantCulture), Quote(p.DateCreated.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
                };
                sql.AppendLine($"EXECUTE billing_payment({string.Join(", ", args)});");
            }
            return sql.AppendLine("DEALLOCATE billing_payment;").ToString();
        }

        private static string Quote(string value) => value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";

        /// <summary>
        /// Each non-empty line is "id;state;amount paid". A valid line sets the payment's state, its
        /// remainder (amount - paid) and bank date, and logs it; each bad line gives one message.
        /// </summary>
        public static BankCsvResponseDto Apply(Store store, UserRecord me, string text)
        {
            var errors = new List<string>();
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                var line = lines[n].Trim().TrimStart('\uFEFF');
                if (line.Length == 0) continue;
                var f = line.Split(';').Select(x => x.Trim()).ToArray();
                PaymentDto p = null;
                string error =
                    f.Length != 3 ? $"Γραμμή {n + 1}: αναμένονται 3 πεδία (κωδικός;κατάσταση;ποσό), βρέθηκαν {f.Length}."
                    : !int.TryParse(f[0], NumberStyles.None, CultureInfo.InvariantCulture, out var id) ? $"Γραμμή {n + 1}: μη αριθμητικός κωδικός πληρωμής «{f[0]}»."
                    : (p = PaymentEndpoints.Find(store, me, id)) == null ? $"Γραμμή {n + 1}: δεν υπάρχει πληρωμή με κωδικό {id}."
                    : !short.TryParse(f[1], NumberStyles.None, CultureInfo.InvariantCulture, out var state) ? $"Γραμμή {n + 1}: μη αριθμητική κατάσταση «{f[1]}»."
                    : state >= PaymentHelper.PaymentStateNames.Length ? $"Γραμμή {n + 1}: άγνωστη κατάσταση {state}."
                    : !decimal.TryParse(f[2].Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var paid)
                        ? $"Γραμμή {n + 1}: μη αριθμητικό ποσό «{f[2]}»."
                    : paid > p.Amount ? $"Γραμμή {n + 1}: το ποσό {paid:0.00} ξεπερνά το ποσό της πληρωμής {p.Amount:0.00}."
                    : Update(store, me, p, state, paid);
                if (error != null) errors.Add(error);
            }
            return new BankCsvResponseDto { IsValid = errors.Count == 0, ErrorMessages = errors };
        }

        private static string Update(Store store, UserRecord me, PaymentDto p, short state, decimal paid)
        {
            (p.PaymentState, p.Remainder, p.DateBank) = (state, p.Amount - paid, DateTime.UtcNow);
            PaymentEndpoints.AddLog(store, p,
                $"Απάντηση Τράπεζας: {PaymentEndpoints.StateName(state)}, πληρωμένο ποσό {paid:0.00}, υπόλοιπο {p.Remainder:0.00}", me.UserName);
            return null;
        }
    }
}
