/*
 * Tests the lease page of an application through bUnit against the shared server fixture. Each
 * test opens the page with Open, which signs in and renders the dialog host before the page. It
 * then ticks rows with Select and opens the contract with View. The assertions read either the
 * dialog's markup or what the page hands on: the HTML given to the print call, or the Word file
 * caught by SavedFiles. AssertOnly checks that exactly the expected ATAK codes from Ataks appear
 * in that text.
 */
using Billing.Client.Pages.Misthotiria;
using Bunit;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using Microsoft.AspNetCore.Components.Authorization;
using Radzen.Blazor;
using Xunit;

namespace Billing.Tests
{
    /// <summary>Job 13: the lease page, its parcels, the owners check, the contract, print and Word.</summary>
    public class MisthotiriaTests : IClassFixture<ServerFixture>
    {
        // Application 6: parcels of 105306379 (ATAK 147815445470, 272843884822) and of 171627860
        // (585641367957, 442976672168, 935001402156), seeded in another order.
        private static readonly string[] Ataks = ["147815445470", "272843884822", "585641367957", "442976672168", "935001402156"];

        private readonly ServerFixture server;

        public MisthotiriaTests(ServerFixture server) => this.server = server;

        [Fact]
        public async Task Lease_page_prints_and_saves_the_contract_of_the_selected_parcels()
        {
            // Each test owns its context and disposes it at the end, so the JS interop invocations
            // read below belong to this test only.
            using var ctx = new ClientContext(server);
            var files = new SavedFiles();
            // The handler is registered before the page renders, so the Word save later in this
            // test is captured in files.Files instead of reaching a browser.
            ctx.JSInterop.AddInvocationHandler(files);
            var (page, dialogs) = await Open(ctx, "6");

            // Rows 0 and 1 are the two parcels of the first tax number, since the page lists
            // parcels grouped by tax number (see the next test), so this selection has a single
            // owner.
            Select(page, "r0 r1");
            View(page);
            dialogs.WaitForAssertion(() => Assert.Contains("Ιδιωτικό Συμφωνητικό", dialogs.Markup));
            Button(dialogs, "Εκτύπωση").Click();
            await ClientContext.Until(() => ctx.JSInterop.Invocations["appendPrinting.print"].Count > 0);
            // Single also checks that the contract was printed exactly once; its first argument is
            // the HTML text sent for printing.
            var printed = (string)ctx.JSInterop.Invocations["appendPrinting.print"].Single().Arguments[0];
            AssertOnly(printed, Ataks[0], Ataks[1]);
            Assert.Contains("Σταθοπούλου Δήμητρα", printed);

            // The selection of rows 0 and 1 is still in place, so the same contract is opened
            // again, this time to save it as Word.
            View(page);
            dialogs.WaitForAssertion(() => Assert.Contains("Αποθήκευση σε Word", dialogs.Markup));
            Button(dialogs, "Αποθήκευση σε Word").Click();
            dialogs.WaitForAssertion(() => Assert.Single(files.Files), TimeSpan.FromSeconds(10));
            var (name, bytes) = files.Files.Single();
            // The name carries a yyyy-mm-dd date, then a tax number and the owner's name joined by
            // underscores.
            Assert.Matches(@"^misthotirio_\d{4}-\d{2}-\d{2}_140254777_Σταθοπούλου_Δήμητρα\.docx$", name);
            using var word = WordprocessingDocument.Open(new MemoryStream(bytes), false);
            // An empty list means the generated package has no schema errors, checked before its
            // text is read.
            Assert.Empty(new OpenXmlValidator().Validate(word));
            AssertOnly(word.MainDocumentPart.Document.Body.InnerText, Ataks[0], Ataks[1]);
        }

        [Fact]
        public async Task Parcels_are_listed_by_tax_number()
        {
            using var ctx = new ClientContext(server);
            var (page, _) = await Open(ctx, "6");
            var taxNumbers = page.FindAll("tbody tr td:nth-child(2)").Select(c => c.TextContent.Trim());
            // The parcels are seeded in another order, so this proves the page groups them by tax
            // number; the row indexes in the other tests rely on this order.
            Assert.Equal(["105306379", "105306379", "171627860", "171627860", "171627860"], taxNumbers);
        }

        /// <summary>r{i} clicks row i, h clicks the header box; then the contract button answers.</summary>
        [Theory]
        [InlineData("r0 r2", "κοινό ιδιοκτήτη")]
        [InlineData("h", "κοινό ιδιοκτήτη")]
        [InlineData("r0 r0", "τουλάχιστον ένα αγροτεμάχιο")]
        [InlineData("h h", "Δεν υπάρχει επιλεγμένο μισθωτήριο")]
        [InlineData("r2 r4", "Ιδιωτικό Συμφωνητικό")]
        public async Task Contract_needs_parcels_of_one_owner(string clicks, string answer)
        {
            using var ctx = new ClientContext(server);
            var (page, dialogs) = await Open(ctx, "6");
            // Rows 0-1 have one owner and rows 2-4 another. So "r0 r2" and "h" (all five rows) mix
            // owners and are refused. "r0 r0" ticks a row and unticks it again, leaving nothing
            // selected. "r2 r4" stays within one owner and gets the contract.
            Select(page, clicks);
            View(page);
            dialogs.WaitForAssertion(() => Assert.Contains(answer, dialogs.Markup));
        }

        [Fact]
        public async Task A_parcel_dropped_after_a_refused_try_stays_out_of_the_contract()
        {
            using var ctx = new ClientContext(server);
            var (page, dialogs) = await Open(ctx, "6");
            Select(page, "r0 r1 r2");
            View(page);
            dialogs.WaitForAssertion(() => Assert.Contains("κοινό ιδιοκτήτη", dialogs.Markup));
            Button(dialogs, "OK").Click();

            // Clicking row 2 again unticks it, leaving rows 0 and 1; the contract must then hold
            // only their two ATAKs, not the dropped one.
            Select(page, "r2");
            View(page);
            dialogs.WaitForAssertion(() => Assert.Contains("Ιδιωτικό Συμφωνητικό", dialogs.Markup));
            AssertOnly(dialogs.Find("#html-content").InnerHtml, Ataks[0], Ataks[1]);
        }

        [Fact]
        public async Task An_application_without_parcels_shows_the_empty_state()
        {
            using var ctx = new ClientContext(server);
            var (page, _) = await Open(ctx, "12");
            page.WaitForAssertion(() => Assert.Contains("Δεν υπάρχουν αγροτεμάχια", page.Markup));
            Assert.Contains("956004724", page.Markup);
            // The empty state takes the place of the parcels table entirely, so not even an empty
            // table is rendered.
            Assert.Empty(page.FindAll("table"));
        }

        private static async Task<(IRenderedComponent<CascadingAuthenticationState>, IRenderedComponent<RadzenDialog>)> Open(ClientContext ctx, string appId)
        {
            await ctx.SignIn("admin", "admin123");
            // The dialog host is rendered before the page, so dialogs the page opens show up in
            // this component's markup.
            var dialogs = ctx.Render<RadzenDialog>();
            var page = ctx.RenderPage<Misthotiria>(p => p.Add(x => x.AppId, appId));
            // Application 12 has no parcels, so its tax number is awaited instead of the first
            // ATAK; either one shows the page has loaded its data.
            page.WaitForAssertion(() => Assert.Contains(appId == "12" ? "956004724" : Ataks[0], page.Markup), TimeSpan.FromSeconds(10));
            return (page, dialogs);
        }

        /// <summary>Clicks in turn: r{i} a cell of row i, h the header box; each click is drawn before the next.</summary>
        private static void Select(IRenderedComponent<CascadingAuthenticationState> page, string clicks)
        {
            var rowElements = page.FindAll("tbody tr");
            var rows = rowElements.Count;
            // Rows already ticked when Select starts are counted first, so a later "h" or a second
            // toggle of a row predicts the right result.
            var selected = Enumerable.Range(0, rows).Where(i => rowElements[i].QuerySelector(".rz-chkbox[aria-checked=true]") != null).ToHashSet();
            foreach (var click in clicks.Split(' '))
            {
                if (click == "h")
                {
                    page.Find("thead .rz-chkbox-box").Click();
                    // The header box unticks all rows only when every row is ticked; otherwise it
                    // ticks them all. For example, "h h" on five rows goes 0 → 5 → 0.
                    selected = selected.Count == rows ? [] : Enumerable.Range(0, rows).ToHashSet();
                }
                else
                {
                    var row = int.Parse(click[1..]);
                    // The row is clicked on its third cell, away from the checkbox. The row list
                    // is fetched again because the rows may have been re-rendered after the
                    // previous click.
                    page.FindAll("tbody tr")[row].QuerySelectorAll("td")[2].Click();
                    // The set tracks the expected selection: Remove fails for an unticked row, so
                    // that row is added, and a second click on the same row takes it out again.
                    if (!selected.Remove(row)) selected.Add(row);
                }
                // Waiting until the ticked boxes match the expected count keeps the next click
                // from landing on a frame that has not yet drawn the previous one.
                page.WaitForAssertion(() => Assert.Equal(selected.Count, page.FindAll("tbody .rz-chkbox[aria-checked=true]").Count));
            }
        }

        private static void View(IRenderedComponent<CascadingAuthenticationState> page) =>
            page.FindAll("button").Single(b => b.TextContent.Contains("Εμφάνιση")).Click();

        private static AngleSharp.Dom.IElement Button(IRenderedComponent<RadzenDialog> dialogs, string text) =>
            dialogs.FindAll("button").Last(b => b.TextContent.Contains(text));

        private static void AssertOnly(string contract, params string[] ataks)
        {
            foreach (var atak in Ataks)
            {
                // Each of the five known ATAKs must appear in the text exactly when it is in the
                // expected list. So both a missing parcel and an extra parcel fail the check.
                Assert.Equal(ataks.Contains(atak), contract.Contains(atak));
            }
        }
    }
}
