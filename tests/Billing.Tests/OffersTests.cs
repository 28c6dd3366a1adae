/*
 * Tests the applications list, the offers list and the offer edit page, and runs offer calculation
 * against the shared server fixture. Each test signs in on a fresh ClientContext, renders a page
 * and drives it through the DOM. It then checks the markup or reads back through the HTTP
 * repositories. NewOffer saves offers straight through the repository, so a page opens with known
 * lines. Editing replaces the offer repository with LateOffers, which delays loading an existing
 * offer. Open waits until the lines and the service list are drawn, and AddLine, Pick and Disabled
 * then work on the dropdowns of single lines.
 */
using Billing.Client.HttpRepository;
using Billing.Client.Pages.Offers;
using Billing.Client.Pages.VelverenApplications;
using Billing.Shared.DataTranferObjects;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Xunit;

namespace Billing.Tests
{
    /// <summary>Jobs 9 and 10: applications, offers, and the pricing rules under them.</summary>
    public class OffersTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Used for every wait that depends on a round trip to the server.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly ServerFixture server;

        public OffersTests(ServerFixture server) => this.server = server;

        [Fact]
        public async Task Applications_page_shows_the_first_server_page_and_the_total()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var page = ctx.RenderPage<Applications>();
            page.WaitForAssertion(() => Assert.Equal(50, page.FindAll("tr.rz-data-row").Count), Wait);
            // The grid shows one server page of 50 rows, while the pager summary reports all 55
            // applications.
            Assert.Contains("55", page.Find(".rz-pager-summary").TextContent);
        }

        [Fact]
        public async Task An_offer_calculated_from_an_application_is_saved_with_its_total()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("kyd", "kyd123");
            var page = ctx.RenderPage<EditOffer>(p => p.Add(x => x.Id, "0").Add(x => x.AppId, "4"));
            page.WaitForAssertion(() => Assert.Contains("Βασικός Τιμοκατάλογος 2025", page.Markup), Wait);

            // Calculating fills in the offer's lines; the page is then expected to show exactly
            // one line before the form is submitted.
            Button(page, "Υπολογισμός Προσφοράς").Click();
            page.WaitForAssertion(() => Assert.Single(page.FindAll("input[name=FinalAmount]")), Wait);
            page.Find("form").Submit();
            // Navigation to the offers list is taken as the sign that the save succeeded.
            page.WaitForAssertion(() => Assert.EndsWith("/offers", ctx.Uri), Wait);

            var saved = (await ctx.Get<IOfferHttpRepository>().GetOffers(false, "446067679")).Results.Single();
            Assert.True(saved.CalculatedAmount > 0);
            // Nothing was changed after calculating, so the saved amount equals the calculated
            // one.
            Assert.Equal(saved.CalculatedAmount, saved.Amount);
        }

        [Fact]
        public async Task Saving_before_calculating_shows_the_calculate_first_alert()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var host = ctx.Render<RadzenDialog>();
            var page = ctx.RenderPage<EditOffer>(p => p.Add(x => x.Id, "0").Add(x => x.AppId, "5"));
            page.WaitForAssertion(() => Assert.Contains("Βασικός Τιμοκατάλογος 2025", page.Markup), Wait);

            page.Find("form").Submit();
            host.WaitForAssertion(() => Assert.Contains("Πρέπει να υπολογιστεί πρώτα η προσφορά", host.Markup), Wait);
            // Besides the alert, no offer may exist for this application's tax number, so the
            // refused save sent nothing.
            Assert.Empty((await ctx.Get<IOfferHttpRepository>().GetOffers(true, "949252047")).Results);
        }

        [Fact]
        public async Task Print_sends_the_offers_html_to_the_printing_service()
        {
            using var ctx = await Editing();
            var host = ctx.Render<RadzenDialog>();
            // Offer 1 is opened with its three lines loaded before its display is requested.
            var page = Open(ctx, "1", 3);

            Button(page, "Εμφάνιση Προσφοράς").Click();
            host.WaitForAssertion(() => Assert.Contains("Μακρή Αικατερίνη", host.Markup), Wait);
            Button(host, "Εκτυπωση").Click();
            // Assert.Single inside the wait also requires exactly one print call; the HTML sent
            // must contain a table cell with the VELVEREN23 service code.
            host.WaitForAssertion(() => Assert.Contains("<td>VELVEREN23</td>",
                (string)Assert.Single(ctx.JSInterop.Invocations["appendPrinting.print"]).Arguments[0]), Wait);
        }

        [Fact]
        public async Task Deleting_an_offer_removes_it_from_the_list()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("employee", "employee123");
            // The new offer for application 17 is awaited as the list's first row, and that row is
            // the one deleted.
            await NewOffer(ctx, "17", 100);
            var host = ctx.Render<RadzenDialog>();
            var list = ctx.RenderPage<Offers>();
            list.WaitForAssertion(() => Assert.Contains("250370740", list.Find("tr.rz-data-row").TextContent), Wait);
            // The row count is taken before deleting, so the check below is relative to whatever
            // the list holds at that point.
            var rows = list.FindAll("tr.rz-data-row").Count;

            list.Find("tr.rz-data-row").QuerySelectorAll("button")[1].Click();
            // The click sits inside the wait, so it is retried until the confirmation dialog has
            // rendered its button.
            host.WaitForAssertion(() => Button(host, "Ενταξει").Click(), Wait);
            list.WaitForAssertion(() => Assert.Equal(rows - 1, list.FindAll("tr.rz-data-row").Count), Wait);
            Assert.DoesNotContain("250370740", list.Markup);
        }

        /// <summary>Application 85 is "Νικολάου Ιωάννα & ΣΙΑ Ο.Ε."; application 14 and offer 3 are "Νικολάου Ιωάννα".</summary>
        [Fact]
        public async Task A_name_filter_with_an_ampersand_reaches_the_list_and_the_export_whole()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            await NewOffer(ctx, "85", 100);
            var applications = ctx.Get<IVelverenHttpRepository>();
            var offers = ctx.Get<IOfferHttpRepository>();
            // Per the summary above, other records share the name without "& ΣΙΑ". If the filter
            // were cut at the ampersand, they could match too, so each query must return only
            // application 85's tax number. The same holds for the list and the CSV export of both
            // applications and offers.
            Assert.Equal(["387704963"], (await applications.GetApplications(name: "Ιωάννα & ΣΙΑ")).Results.Select(a => a.Tax_number));
            // Distinct folds repeated tax numbers in the applications export into one before the
            // comparison.
            Assert.Equal(["387704963"], Column(await applications.GetApplicationsExport("csv", name: "Ιωάννα & ΣΙΑ"), 1).Distinct());
            Assert.Equal(["387704963"], (await offers.GetOffers(true, "", "Ιωάννα & ΣΙΑ")).Results.Select(o => o.Tax_number));
            Assert.Equal(["387704963"], Column(await offers.GetOffersExport("csv", "", "Ιωάννα & ΣΙΑ"), 1));
        }

        [Fact]
        public async Task Offers_export_follows_the_user_name_filter_of_the_list()
        {
            using var ctx = new ClientContext(server);
            var files = new SavedFiles();
            ctx.JSInterop.AddInvocationHandler(files);
            await ctx.SignIn("admin", "admin123");
            var list = ctx.RenderPage<Offers>();
            list.WaitForAssertion(() => Assert.Contains("791274606", list.Markup), Wait);

            list.Find("input[aria-label^='Χρηστης filter value']").Change("kyd");
            // The user name filter is applied by submitting that column's filter form after its
            // value has been typed in.
            list.Find("form[id$='UserName-form']").Submit();
            // This tax number's offer was visible before filtering and must disappear, which shows
            // the list was actually filtered before exporting.
            list.WaitForAssertion(() => Assert.DoesNotContain("791274606", list.Markup), Wait);
            Button(list, "Export CSV").Click();
            await ClientContext.Until(() => files.Files.Count > 0);
            var userNames = Column(new MemoryStream(files.Files["export.csv"]), 7);
            // Without this check, Assert.All would pass on an export with no data rows.
            Assert.NotEmpty(userNames);
            Assert.All(userNames, name => Assert.Equal("kyd", name));
        }

        [Fact]
        public async Task Recalculating_gives_the_VELVEREN_line_the_new_amount_without_the_old_discount()
        {
            using var ctx = await Editing();
            var offer = await NewOffer(ctx, "10", 200);
            var page = Open(ctx, offer.Id.ToString(), 1);
            page.Find("input[name=Discount]").Change("25");
            // Discount is a percentage of the line's amount: 200 with 25 off gives 150.00.
            page.WaitForAssertion(() => Assert.Equal("150.00", page.Find("input[name=FinalAmount]").GetAttribute("value")));

            Button(page, "Υπολογισμός Προσφοράς").Click();
            // The calculated label still reads 200.00 until the new calculation arrives, so the
            // wait looks for it to change.
            page.WaitForAssertion(() => Assert.NotEqual("200.00", page.Find("label[name=CalculatedAmount]").TextContent), Wait);
            var calculated = page.Find("label[name=CalculatedAmount]").TextContent;
            // After recalculating, the VELVEREN line takes the new calculated amount as both
            // amount and final amount, and the earlier 25 discount is reset to 0.00.
            Assert.Equal([calculated, "0.00", calculated], new[] { "Amount", "Discount", "FinalAmount" }.Select(n => page.Find($"input[name={n}]").GetAttribute("value")));
        }

        /// <summary>VELVEREN 200, DIASRF 20 and PAG 10 %: the total is (VELVEREN + 20) x 1.1.</summary>
        [Theory]
        [InlineData("Discount", "25", "25.00", "150.00", "17.00", "187.00")]
        [InlineData("FinalAmount", "170", "15.00", "170.00", "19.00", "209.00")]
        public async Task Discount_and_amount_recompute_each_other_and_PAG_is_a_share_of_the_rest(
            string field, string value, string discount, string amount, string pag, string total)
        {
            using var ctx = await Editing();
            var offer = await NewOffer(ctx, "10", 200, [("DIASRF", 20), ("PAG", 0)]);
            var page = Open(ctx, offer.Id.ToString(), 3);

            // Only the first line, VELVEREN, is edited; index 0 selects its field among the three
            // lines.
            page.FindAll($"input[name={field}]")[0].Change(value);
            // Case 1: a 25 % discount gives 150, PAG is 10 % of 150 + 20, so 17, and the total is
            // 187. Case 2: a final amount of 170 gives a 15 % discount, PAG 19 and a total of 209.
            // The label named Amount shows this offer total.
            page.WaitForAssertion(() => Assert.Contains(total, page.Find("label[name=Amount]").TextContent));
            Assert.Equal(discount, page.FindAll("input[name=Discount]")[0].GetAttribute("value"));
            Assert.Equal(amount, page.FindAll("input[name=FinalAmount]")[0].GetAttribute("value"));
            // Index 2 is the third line, PAG, whose final amount is recomputed from the two other
            // lines.
            Assert.Equal(pag, page.FindAll("input[name=FinalAmount]")[2].GetAttribute("value"));
        }

        /// <summary>ECO61 costs 4 a cultivated hectare, held between the configured 50 and 300.</summary>
        [Theory]
        [InlineData(2.17, "50.00")]
        [InlineData(26.5, "106.00")]
        [InlineData(80, "300.00")]
        public async Task ECO61_is_priced_by_area_within_the_configured_bounds(decimal area, string price)
        {
            using var ctx = await Editing();
            // The area is overridden in the saved offer's application summary, so ECO61 is priced
            // from this value and not from the application's own area.
            var offer = await NewOffer(ctx, "11", 100, [], area);
            var page = Open(ctx, offer.Id.ToString(), 1);

            AddLine(page, 2);
            Pick(page, 1, "ECO61");
            // At 4 a hectare: 2.17 ha gives 8.68, raised to 50.00; 26.5 ha gives 106.00; 80 ha
            // gives 320, held down to 300.00.
            page.WaitForAssertion(() => Assert.Equal(price, page.FindAll("input[name=FinalAmount]")[1].GetAttribute("value")));
        }

        /// <summary>Application 10: 34.67 ha, so 138.68 before any calculation of a new offer.</summary>
        [Fact]
        public async Task ECO61_of_a_new_offer_is_priced_by_the_applications_area()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var page = ctx.Render<EditOffer>(p => p.Add(x => x.Id, "0").Add(x => x.AppId, "10"));
            page.WaitForAssertion(() => Assert.Contains("Βασικός Τιμοκατάλογος 2025", page.Markup), Wait);

            AddLine(page, 1);
            Pick(page, 0, "ECO61");
            // With 34.67 ha, 34.67 × 4 = 138.68, which lies within the bounds and needs no
            // calculation first.
            page.WaitForAssertion(() => Assert.Equal("138.68", page.Find("input[name=FinalAmount]").GetAttribute("value")));
        }

        [Fact]
        public async Task A_service_code_is_offered_once_per_offer()
        {
            using var ctx = await Editing();
            var offer = await NewOffer(ctx, "12", 100, [("DIASRF", 20)]);
            var page = Open(ctx, offer.Id.ToString(), 2);

            AddLine(page, 3);
            // The new third line's dropdown disables the codes the two other lines already use.
            page.WaitForAssertion(() => Assert.Equal(["DIASRF", "VELVEREN23"], Disabled(page, 2)), Wait);
            Pick(page, 2, "ECO61");
            page.WaitForAssertion(() => Assert.Equal(["DIASRF", "ECO61", "VELVEREN23"], Disabled(page, 2)), Wait);
            page.FindAll("button").Where(b => b.TextContent.Contains("delete")).ElementAt(1).Click();
            page.WaitForAssertion(() => Assert.Equal(["ECO61", "VELVEREN23"], Disabled(page, 1)), Wait);
        }

        /// <summary>Application 1: 52.96 ha. Bands (0, 50] 100 and (50, ∞) 2, basic cost 10.</summary>
        [Theory]
        [InlineData(false, 0, 0, 210)]
        [InlineData(true, 0, 0, 115.92)]
        [InlineData(true, 150, 0, 150)]
        [InlineData(false, 0, 180, 180)]
        public async Task Calculation_prices_the_quantitys_band_within_min_and_max(bool perUnit, int min, int max, decimal expected)
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            // The name includes the case's parameters, so each case's price list can be found by
            // name among those created on the shared server.
            var list = new PriceListModel { Name = $"Δοκιμή {perUnit} {min} {max}" };
            list.BillingInfo.GeoSpatial.FieldsSize = new()
            {
                IsEnabled = true, IsUnitValue = perUnit,
                Items = [new() { End = 50, Value = perUnit ? 1 : 100 }, new() { Start = 50, End = 1000, Value = perUnit ? 2 : 200 }]
            };
            // MinCost and MaxCost are switched on only when a nonzero value is given.
            list.BillingInfo.Cost = new() { UseBasicCost = true, BasicCost = 10, UseMinCost = min > 0, MinCost = min, UseMaxCost = max > 0, MaxCost = max };
            var repository = ctx.Get<IPricelistHttpRepository>();
            (await repository.CreatePricelist(list)).EnsureSuccessStatusCode();
            var id = (await repository.GetPricelists()).Single(p => p.Name == list.Name).Id;

            var summary = await ctx.Get<IVelverenHttpRepository>().GetApplicationSummary("1");
            var offer = await ctx.Get<IOfferHttpRepository>().CalculateOffer(new OfferDto { PricelistId = id, ApplicationSummary = summary });
            // Application 1 has 52.96 ha, in the second band. Flat: 200 + 10 = 210. Per unit:
            // 52.96 × 2 + 10 = 115.92. With min 150 it is raised to 150. Flat with max 180 it is
            // cut to 180. The answer must also carry UserId 1.
            Assert.Equal((expected, 1), (offer.CalculatedAmount, offer.UserId));
        }

        /// <summary>Saves an offer of the application with a VELVEREN23 line, the lines and, if given, the cultivated area.</summary>
        private static async Task<OfferDto> NewOffer(ClientContext ctx, string appId, decimal velveren, (string Code, decimal Price)[] lines = null, decimal? area = null)
        {
            // Price list 1 is used for every offer saved this way, and the VELVEREN amount is both
            // the calculated amount and the amount, so the offer starts with no discount.
            var offer = new OfferDto { PricelistId = 1, CalculatedAmount = velveren, Amount = velveren };
            offer.ApplicationSummary = await ctx.Get<IVelverenHttpRepository>().GetApplicationSummary(appId);
            // With no area given, the application's own cultivated area is kept.
            offer.ApplicationSummary.FieldsTotalCultivationArea = area ?? offer.ApplicationSummary.FieldsTotalCultivationArea;
            offer.OfferDetails.Items.Add(new() { ServiceCode = "VELVEREN23", CalculatedAmount = velveren, Amount = velveren });
            // Every extra line is saved undiscounted, its price used as both calculated amount and
            // amount.
            offer.OfferDetails.Items.AddRange((lines ?? []).Select(l => new PaymentLineDto { ServiceCode = l.Code, CalculatedAmount = l.Price, Amount = l.Price }));
            // The created offer is returned, so callers can open it by its Id.
            return await ctx.Get<IOfferHttpRepository>().CreateOffer(offer);
        }

        /// <summary>One column of each row of an exported CSV, the header row left out.</summary>
        private static string[] Column(Stream csv, int index) =>
            new StreamReader(csv).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(row => row.Split(';')[index]).ToArray();

        private static AngleSharp.Dom.IElement Button<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
            page.FindAll("button").First(b => b.TextContent.Contains(text));

        /// <summary>
        /// An administrator's context for the edit page. In the test host an answer can arrive while the
        /// page's first frame is being drawn (never in the browser), so GetOffer answers a moment later.
        /// </summary>
        private async Task<ClientContext> Editing()
        {
            var ctx = new ClientContext(server);
            // This registration replaces the offer repository for this context, so the edit page
            // receives LateOffers.
            ctx.Services.AddScoped<IOfferHttpRepository>(sp => new LateOffers(sp.GetRequiredService<HttpClient>()));
            await ctx.SignIn("admin", "admin123");
            return ctx;
        }

        /// <summary>
        /// LateOffers names IOfferHttpRepository again, so its interface methods are mapped anew.
        /// Calls through the interface therefore reach the GetOffer declared with new, while all
        /// other members fall back to OfferHttpRepository.
        /// </summary>
        private class LateOffers(HttpClient http) : OfferHttpRepository(http), IOfferHttpRepository
        {
            /// <summary>
            /// The base call starts only after the 300 ms delay, and Unwrap turns the nested task
            /// into the offer itself.
            /// </summary>
            public new async Task<OfferDto> GetOffer(int id) => await Task.Delay(300).ContinueWith(_ => base.GetOffer(id)).Unwrap();
        }

        /// <summary>The offer's page once its lines and the services are loaded.</summary>
        private static IRenderedComponent<EditOffer> Open(ClientContext ctx, string id, int lines)
        {
            var page = ctx.Render<EditOffer>(p => p.Add(x => x.Id, id));
            page.WaitForAssertion(() =>
            {
                // Lines are counted by their FinalAmount inputs, and the dropdown items show that
                // the list of services has loaded too.
                Assert.Equal(lines, page.FindAll("input[name=FinalAmount]").Count);
                Assert.NotEmpty(page.FindAll("li.rz-dropdown-item"));
            }, Wait);
            return page;
        }

        private static void AddLine(IRenderedComponent<EditOffer> page, int lines)
        {
            Button(page, "add").Click();
            // Waiting for the new count of line dropdowns ensures the added line exists before
            // Pick or Items index into it.
            page.WaitForAssertion(() => Assert.Equal(lines, page.FindAll(".rz-datalist-data .rz-dropdown").Count), Wait);
        }

        private static IEnumerable<AngleSharp.Dom.IElement> Items(IRenderedComponent<EditOffer> page, int line, string state = "") =>
            page.FindAll(".rz-datalist-data .rz-dropdown")[line].QuerySelectorAll("li.rz-dropdown-item" + state);

        private static void Pick(IRenderedComponent<EditOffer> page, int line, string code) =>
            Items(page, line).First(li => li.TextContent.StartsWith(code + "-")).Click();

        /// <summary>The disabled service codes in the dropdown of the line, sorted.</summary>
        private static string[] Disabled(IRenderedComponent<EditOffer> page, int line) =>
            Items(page, line, ".rz-state-disabled").Select(li => li.TextContent.Trim().Split('-')[0]).Order().ToArray();
    }
}
