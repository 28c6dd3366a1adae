// Part of the stand-in for the real billing API server: the in-memory store, seeded from seed.json.
using System.Security.Claims;
using System.Text.Json;
using Billing.Shared.DataTranferObjects;

namespace Billing.Server
{
    /// <summary>A stored user: the UserDto fields plus what never leaves the server.</summary>
    public sealed class UserRecord : UserDto
    {
        public string PasswordHash { get; set; }
        public string RefreshToken { get; set; }
        public DateTime RefreshTokenExpiry { get; set; }

        /// <summary>Binds a handler parameter to the signed-in user (Program makes sure one exists).</summary>
        public static ValueTask<UserRecord> BindAsync(HttpContext context)
        {
            var store = context.RequestServices.GetRequiredService<Store>();
            lock (store.Sync) return ValueTask.FromResult(store.Caller(context.User));
        }
    }

    /// <summary>A farmer's application: the overview fields, the summary numbers, and server-only data.</summary>
    public sealed class ApplicationRecord : ApplicationOverviewDto
    {
        /// <summary>Seat of the holding (shown as "Έδρα Εκμετάλλευσης" on the lease page).</summary>
        public string CommunityField { get; set; }
        public int FieldsCount { get; set; }
        public decimal CattleCount { get; set; }
        public decimal SheepGoatsCount { get; set; }
        /// <summary>The summary numbers; the holder's names are filled in from the record.</summary>
        public ApplicationSummaryDto Summary { get; set; } = new();
        /// <summary>Leased parcels (lease applications only).</summary>
        public List<MisthotiriaDto.MisthotiriaFieldDetails> Parcels { get; set; } = new();
    }

    /// <summary>The shape of seed.json.</summary>
    public sealed class SeedData
    {
        public List<OrganizationDto> Organizations { get; set; } = new();
        public Dictionary<string, string> Config { get; set; } = new();
        public List<UserRecord> Users { get; set; } = new();
        public List<ProductServiceDto> Services { get; set; } = new();
        public List<PriceListModel> Pricelists { get; set; } = new();
        public List<ApplicationRecord> Applications { get; set; } = new();
        public List<OfferDto> Offers { get; set; } = new();
        public List<PaymentDto> Payments { get; set; } = new();
    }

    /// <summary>
    /// The whole data set in memory. Every endpoint takes <see cref="Sync"/> while it reads or
    /// writes, so the lists are only touched by one request at a time.
    /// </summary>
    public sealed class Store
    {
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        public readonly Lock Sync = new();
        public SeedData Data { get; }

        public Store(SeedData data)
        {
            Data = data;
            // Seeded offers name their application only: embed its full summary.
            foreach (var offer in data.Offers)
            {
                var app = FindApplication(offer.ApplicationSummary?.Id);
                if (app != null)
                {
                    offer.ApplicationSummary = Summary(app);
                }
            }
        }

        /// <summary>Reads seed.json from the content root or, failing that, beside the assembly.</summary>
        public static Store Load(string contentRoot)
        {
            var path = new[] { Path.Combine(contentRoot, "seed.json"), Path.Combine(AppContext.BaseDirectory, "seed.json") }
                .First(File.Exists);
            return new Store(JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path), Json));
        }

        /// <summary>A deep copy of a DTO, by its declared type only (no server-only fields).</summary>
        public static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Json), Json);

        public static int NextId<T>(IEnumerable<T> items, Func<T, int> id) => items.Select(id).DefaultIfEmpty(0).Max() + 1;

        /// <summary>The signed-in user behind a validated token, or null.</summary>
        public UserRecord Caller(ClaimsPrincipal principal)
        {
            var id = principal.FindFirstValue(ClaimTypes.NameIdentifier);
            return Data.Users.FirstOrDefault(u => u.Id.ToString() == id && u.IsAuthorized);
        }

        public string OrganizationName(int? id) =>
            Data.Organizations.FirstOrDefault(o => o.id == id?.ToString())?.description ?? "";

        public ApplicationRecord FindApplication(string id) =>
            Data.Applications.FirstOrDefault(a => a.Id.ToString() == id?.Trim());

        /// <summary>The ApplicationSummaryDto of an application.</summary>
        public static ApplicationSummaryDto Summary(ApplicationRecord app)
        {
            var s = Copy(app.Summary);
            s.Id = app.Id.ToString();
            s.Url = $"/offer-edit/0/AppId/{app.Id}";
            s.Tax_number = app.Tax_number;
            s.Name = app.Name;
            s.Last_name = app.Last_name;
            s.First_name = app.First_name;
            return s;
        }
    }

    /// <summary>Roles and visibility of the signed-in user.</summary>
    public static class Access
    {
        /// <summary>Roles bit 2: office (KYD / PELMELOR) administrator.</summary>
        public static bool IsOfficeAdmin(this UserRecord u) => (u.Roles & 2) == 2;

        public static bool IsAnyAdmin(this UserRecord u) => u.IsAdmin || u.IsOfficeAdmin();

        /// <summary>A plain-text error answer (the pages show the body or the reason phrase).</summary>
        public static IResult Error(int status, string message) =>
            Results.Text(message, "text/plain; charset=utf-8", System.Text.Encoding.UTF8, status);

        public static IResult Forbidden() => Error(403, "Δεν έχετε δικαίωμα για αυτή την ενέργεια.");

        public static IResult NotFound(string what) => Error(404, $"Δεν βρέθηκε {what}.");

        /// <summary>Page of a list: page is 1-based, page_size defaults to 50.</summary>
        public static List<T> Page<T>(this IEnumerable<T> items, int? page, int? pageSize)
        {
            int size = pageSize is > 0 ? pageSize.Value : 50, number = page is > 0 ? page.Value : 1;
            return items.Skip((number - 1) * size).Take(size).ToList();
        }

        public static bool Has(this string value, string part) =>
            string.IsNullOrEmpty(part) || (value ?? "").Contains(part.Trim(), StringComparison.CurrentCultureIgnoreCase);

        public static bool Starts(this string value, string part) =>
            string.IsNullOrEmpty(part) || (value ?? "").StartsWith(part.Trim(), StringComparison.CurrentCultureIgnoreCase);

        /// <summary>A date sent as yyyy-MM-dd, or null.</summary>
        public static DateTime? Day(string value) =>
            DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var d) ? d.Date : null;
    }
}
