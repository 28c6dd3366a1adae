/*
 * Drives the client's users, services and price-list pages in bUnit against the server of a
 * ServerFixture, signing in through a ClientContext and then typing, clicking and submitting as a
 * user would. Most tests share the class fixture's server, so they add data under names no other
 * test uses, and one test builds and disposes a server of its own to make loads fail. The pages
 * load and save in the background and redraw meanwhile, so every step waits: WaitForAssertion with
 * the ten-second Wait for markup, Eventually for repository reads, and Act to retry actions whose
 * handler a redraw dropped.
 */
using AngleSharp.Dom;
using Billing.Client.Components;
using Billing.Client.HttpRepository;
using Billing.Client.Pages.Pricelist;
using Billing.Client.Pages.Services;
using Billing.Client.Pages.Users;
using Billing.Shared.DataTranferObjects;
using Bunit;
using Bunit.Rendering;
using Radzen;
using Radzen.Blazor;
using Xunit;

namespace Billing.Tests
{
    /// <summary>Jobs 6-8: users, services and price lists, and the rules under them.</summary>
    public class CatalogTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Bound of every WaitFor call here; Eventually's 50 retries 200 ms apart come to about the
        /// same.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly ServerFixture server;

        public CatalogTests(ServerFixture server) => this.server = server;

        /// <summary>The first cells of the grid's rows (the filter drop-down's rows carry no aria-rowindex).</summary>
        private static List<string> Rows<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.FindAll("tr.rz-data-row[aria-rowindex]").Select(r => r.QuerySelector("td").TextContent.Trim()).ToList();

        /// <summary>Waits until the rows name their organisations: the page has reloaded its grid once they came.</summary>
        private static void OrganisationsShown<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.WaitForAssertion(() => Assert.Contains(page.FindAll("tr.rz-data-row[aria-rowindex]"), r => r.TextContent.Contains("ΚΥΔ Θεσσαλονίκης")), Wait);

        /// <summary>
        /// True once any notification of this context has a detail containing text, including
        /// notifications raised earlier in the same test.
        /// </summary>
        private static bool Notified(ClientContext ctx, string text) => ctx.Get<NotificationService>().Messages.Any(m => m.Detail.Contains(text));

        /// <summary>Reads until done (the pages save in the background), ten seconds at most.</summary>
        private static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            // One read before any delay, so a value already done costs no wait; then up to 50 more
            // reads 200 ms apart. The last value is returned even if done never held, leaving the
            // failure to the caller's assertion.
            var value = await read();
            for (var i = 0; i < 50 && !done(value); i++)
            {
                await Task.Delay(200);
                value = await read();
            }
            return value;
        }

        /// <summary>Acts on freshly found elements: the pages draw again while their lists load.</summary>
        private static async Task Act(Func<Task> action)
        {
            // Tries the action up to 21 times. An UnknownEventHandlerIdException, raised by bUnit
            // when a redraw dropped the element's handler, waits 100 ms and runs the action again,
            // so the lambda must find its elements itself; that exception on the try with i = 20,
            // or any other exception, propagates.
            for (var i = 0; ; i++)
            {
                try { await action(); return; }
                catch (UnknownEventHandlerIdException) when (i < 20) { await Task.Delay(100); }
            }
        }

        [Fact]
        public async Task Users_page_filters_by_user_name_deletes_and_exports()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            // Created through the repository, so the delete below has a row of its own to remove.
            await ctx.Get<IUserHttpRepository>().CreateUser(new UserDto { UserName = "gone.user", Password = "gone123", ConfirmPassword = "gone123" });
            // The dialog host is rendered apart from the page: the add, edit and confirmation
            // dialogs appear in its markup.
            var dialogs = ctx.RenderPage<RadzenDialog>();
            var page = ctx.RenderPage<Users>();
            page.WaitForAssertion(() => Assert.Contains("gone.user", Rows(page)), Wait);
            // The page reloads its grid once the organisations are in; filter after that.
            OrganisationsShown(page);

            // The first input of the grid header takes the user-name filter; the prefix emp must
            // leave the employee row alone.
            await Act(() => page.Find("thead input").ChangeAsync(new() { Value = "emp" }));
            page.WaitForAssertion(() => Assert.Equal("employee", Assert.Single(Rows(page))), Wait);
            // A user added under the filter leaves the list filtered.
            Task add = null;
            // The click's task is kept in add and awaited only after the dialog's form is
            // submitted; Act awaits it here only if it has already faulted, so a stale handler is
            // retried.
            await Act(() => (add = page.FindAll("button").First(b => b.TextContent.Contains("Προσθήκη")).ClickAsync(new())).IsFaulted ? add : Task.CompletedTask);
            dialogs.WaitForElement("input[name=UserName]", Wait).Change("added.user");
            dialogs.Find("form").Submit();
            await add;
            // added.user does not start with emp, so one row left after the add shows the reload
            // kept the filter.
            Assert.Equal("employee", Assert.Single(Rows(page)));
            // An edit saved in the row's dialog shows in the list.
            Task edit = null;
            // The only row left is employee's, so its first button opens that user's dialog;
            // matching the input by value waits until the dialog has loaded the current name.
            await Act(() => (edit = page.Find("tr.rz-data-row[aria-rowindex] button").ClickAsync(new())).IsFaulted ? edit : Task.CompletedTask);
            dialogs.WaitForAssertion(() => dialogs.Find("input[name=Name][value='Νικόλαος Δημητρίου']").Change("Νικόλαος Δ. Δημητρίου"), Wait);
            dialogs.Find("form").Submit();
            await edit;
            Assert.Contains("Νικόλαος Δ. Δημητρίου", page.Find("tr.rz-data-row[aria-rowindex]").TextContent);

            // An empty filter lists every user again, gone.user among them.
            await Act(() => page.Find("thead input").ChangeAsync(new() { Value = "" }));
            page.WaitForAssertion(() => Assert.Contains("gone.user", Rows(page)), Wait);
            Task delete = null;
            // The click waits for the confirmation: only a refused click is awaited here.
            await Act(() => (delete = page.FindAll("tr.rz-data-row[aria-rowindex]").First(r => r.TextContent.Contains("gone.user"))
                .QuerySelectorAll("button").Last().ClickAsync(new())).IsFaulted ? delete : Task.CompletedTask);
            dialogs.WaitForElements(".rz-dialog button", Wait).First(b => b.TextContent.Contains("Ok")).Click();
            await delete;
            page.WaitForAssertion(() => Assert.DoesNotContain("gone.user", Rows(page)), Wait);

            await Act(() => page.FindAll("button").First(b => b.TextContent.Contains("Export")).ClickAsync(new()));
            // The export ends in a downloadFile JS interop call, which is polled for; exactly one
            // call is expected, with export.xlsx as its first argument.
            await Eventually(() => Task.FromResult(ctx.JSInterop.Invocations["downloadFile"].Count), n => n > 0);
            Assert.Equal("export.xlsx", ctx.JSInterop.Invocations["downloadFile"].Single().Arguments[0]);
        }

        [Fact]
        public async Task Users_page_organisation_filter_lists_that_organisation_only()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var page = ctx.RenderPage<Users>();
            // kyd is listed before the filter is used, so a single employee row afterwards shows
            // the filter took effect.
            page.WaitForAssertion(() => Assert.Contains("kyd", Rows(page)), Wait);
            OrganisationsShown(page);

            // The organisation drop-down's rows lie in .rz-dropdown-panel without aria-rowindex,
            // so Rows never counts them; clicking the Θεσσαλονίκης row selects that organisation.
            await Act(() => page.FindAll(".rz-dropdown-panel tr.rz-data-row").First(r => r.TextContent.Contains("Θεσσαλονίκης")).ClickAsync(new()));

            page.WaitForAssertion(() => Assert.Equal("employee", Assert.Single(Rows(page))), Wait);
        }

        [Fact]
        public async Task A_failed_users_load_is_reported_once()
        {
            // A server of its own, since this test stops it; stopping the shared fixture would
            // leave the other tests without one.
            var gone = new ServerFixture();
            using var ctx = new ClientContext(gone);
            await ctx.SignIn("admin", "admin123");
            var page = ctx.RenderPage<Users>();
            OrganisationsShown(page);
            // Stopped only after the first load and the organisations have arrived, so the failure
            // comes from the load that the filter change starts.
            gone.Dispose();

            // WaitAsync(Wait) makes the change fail with a timeout after ten seconds rather than
            // wait on the stopped server without limit.
            await Act(() => page.Find("thead input").ChangeAsync(new() { Value = "emp" }).WaitAsync(Wait));
            await Eventually(() => Task.FromResult(Notified(ctx, "Αδυναμία εμφάνισης Χρηστών")), done => done);
            // One more second lets a repeated notification arrive before counting, so
            // Assert.Single catches a duplicate report.
            await Task.Delay(1000);
            Assert.Single(ctx.Get<NotificationService>().Messages, m => m.Detail == "Αδυναμία εμφάνισης Χρηστών");
        }

        [Theory]
        [InlineData("pass999", "pass999", true)]
        [InlineData("pass999", "other99", false)]
        public async Task Edit_dialog_changes_the_password_only_when_both_fields_match(string password, string confirm, bool changed)
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            // bool.ToString gives pw.True or pw.False, one user for each case, as both cases run
            // against the shared server.
            var name = "pw." + changed;
            await ctx.Get<IUserHttpRepository>().CreateUser(new UserDto { UserName = name, IsAuthorized = true, Password = "first1", ConfirmPassword = "first1" });
            // Single fails if the lookup returns anything besides the user just created.
            var id = (await ctx.Get<IUserHttpRepository>().GetUsers(name)).Single().Id;

            var dialog = ctx.RenderPage<EditUser>(p => p.Add(x => x.Id, id.ToString()));
            dialog.WaitForElement("input[name=Password]", Wait).Change(password);
            dialog.Find("input[name=ConfirmPassword]").Change(confirm);
            dialog.Find("form").Submit();

            // A second context signs in on its own, leaving ctx's administrator session as it was.
            using var other = new ClientContext(server);
            if (!changed)
                dialog.WaitForAssertion(() => Assert.Contains("Οι κωδικοί δεν είναι ίδιοι.", dialog.Markup), Wait);
            // When the passwords match, sign-in with the new one is retried until it succeeds, as
            // the dialog saves in the background. On a mismatch done is true at once:
            // r.IsAuthSuccessful || true stops after one attempt, and that attempt must fail.
            Assert.Equal(changed, (await Eventually(() => other.SignIn(name, password), r => r.IsAuthSuccessful || !changed)).IsAuthSuccessful);
            Assert.Equal(!changed, (await other.SignIn(name, "first1")).IsAuthSuccessful);
        }

        [Fact]
        public async Task Duplicate_user_name_shows_the_servers_message()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            // Id 0 opens the dialog for a new user.
            var dialog = ctx.RenderPage<EditUser>(p => p.Add(x => x.Id, "0"));
            // Kyd differs from the kyd account only in letter case, and the server's refusal
            // quoting the typed name is still expected.
            dialog.WaitForElement("input[name=UserName]", Wait).Change("Kyd");
            dialog.Find("form").Submit();
            dialog.WaitForAssertion(() => Assert.True(Notified(ctx, "«Kyd» χρησιμοποιείται ήδη")), Wait);
        }

        [Fact]
        public async Task Service_dialogs_add_a_service_and_lock_its_price()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var add = ctx.RenderPage<AddService>();
            // No other test uses this code, so Single below finds only this service.
            add.WaitForElement("input[name=ServiceCode]", Wait).Change("ΣΥΜΒ");
            add.Find("input[name=Name]").Change("Σύνταξη συμβολαίου");
            add.Find("input[name=Price]").Change("25");
            add.Find("form").Submit();
            var repo = ctx.Get<IProductServiceHttpRepository>();
            var added = (await Eventually(() => repo.GetProductServices(), l => l.Any(s => s.ServiceCode == "ΣΥΜΒ"))).Single(s => s.ServiceCode == "ΣΥΜΒ");
            // Added by the administrator, the service is expected with price 25, organization 0
            // and its price still open to change.
            Assert.Equal((25m, 0, true), (added.Price, added.OrganizationId, added.AllowPriceChange));

            var edit = ctx.RenderPage<EditService>(p => p.Add(x => x.Id, added.Id.ToString()));
            // Clicking the dialog's first checkbox must turn the price input read-only; after the
            // submit the stored service must no longer allow price changes.
            await Act(() => edit.WaitForElement(".rz-chkbox-box", Wait).ClickAsync(new()));
            edit.WaitForAssertion(() => Assert.True(edit.Find("input[name=Price]").HasAttribute("readonly")), Wait);
            edit.Find("form").Submit();
            Assert.False((await Eventually(() => repo.GetProductService(added.Id), s => !s.AllowPriceChange)).AllowPriceChange);
        }

        [Theory]
        [InlineData("   ", "είναι υποχρεωτικός")]
        [InlineData("pag", "Υπάρχει ήδη υπηρεσία με κωδικό «pag»")]
        public async Task Refused_service_shows_the_servers_message(string code, string message)
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("kyd", "kyd123");
            var add = ctx.RenderPage<AddService>();
            add.WaitForElement("input[name=ServiceCode]", Wait).Change(code);
            add.Find("form").Submit();
            add.WaitForAssertion(() => Assert.True(Notified(ctx, message)), Wait);
        }

        [Theory]
        [InlineData("admin", "admin123", "PAG", true)]
        [InlineData("kyd", "kyd123", "PAG", false)]
        [InlineData("kyd", "kyd123", "ΜΕΤΑΒ", true)]
        [InlineData("employee", "employee123", "ΒΕΒΚ", false)]
        public async Task Services_page_offers_edit_and_delete_to_the_services_owner_only(string user, string password, string code, bool allowed)
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn(user, password);
            var page = ctx.RenderPage<Services>();
            // The row is found by the service code in its first cell; Single fails if that code is
            // missing or appears twice.
            var row = page.WaitForElements("tr.rz-data-row", Wait).Single(r => r.QuerySelector("td").TextContent.Trim() == code);
            // The icons' text names the buttons: an owner sees exactly edit and delete, anyone
            // else no icon buttons in that row. Here admin owns PAG, kyd owns ΜΕΤΑΒ but not PAG,
            // employee does not own ΒΕΒΚ.
            Assert.Equal(allowed ? new[] { "edit", "delete" } : [], row.QuerySelectorAll("button i").Select(i => i.TextContent).ToArray());
        }

        [Fact]
        public async Task Price_list_added_with_limits_percent_and_bands_comes_back_in_the_edit_page()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var add = ctx.RenderPage<AddPricelist>();
            add.WaitForElement("input[name=Name]", Wait).Change("Δοκιμαστικός");
            // The second checkbox and the third switch have no names and are picked by position;
            // the edit page below checks the switch at the same index.
            add.FindAll(".rz-chkbox-box")[1].Click();
            add.Find(".rz-numeric input[name=MinCost]").Change("40");
            add.FindAll(".rz-switch")[2].Click();
            add.Find(".rz-numeric input[name=DikaiomataPososto]").Change("2.5");
            // Looked up afresh on every call, as each added band redraws the buttons.
            IElement AddRow() => add.FindAll("button").First(b => b.TextContent.Trim() == "add");
            // Three bands: the first ends at 1000, the second at 5000, and the third keeps its
            // default end and gets cost 30.
            AddRow().Click();
            add.Find("input[name=EndValue]").Change("1000");
            AddRow().Click();
            add.FindAll("input[name=EndValue]")[1].Change("5000");
            AddRow().Click();
            add.FindAll("input[name=Cost]")[2].Change("30");
            add.FindAll("button").First(b => b.TextContent.Contains("Αποθήκευση")).Click();
            // Saving returns to the price-list list; the saved list is then found by name through
            // the repository.
            add.WaitForAssertion(() => Assert.EndsWith("/pricelists", ctx.Uri), Wait);

            var saved = (await ctx.Get<IPricelistHttpRepository>().GetPricelists()).Single(p => p.Name == "Δοκιμαστικός");
            var edit = ctx.RenderPage<EditPricelist>(p => p.Add(x => x.PriceListId, saved.Id.ToString()));
            edit.WaitForElement("input[name=EndValue]", Wait);
            // Values come back with two decimals and the percentage with a % sign: 40 shows as
            // 40.00, 2.5 as 2.50%.
            Assert.Equal("40.00", edit.Find(".rz-numeric input[name=MinCost]").GetAttribute("value"));
            Assert.Equal("2.50%", edit.Find(".rz-numeric input[name=DikaiomataPososto]").GetAttribute("value"));
            Assert.Contains("rz-switch-checked", edit.FindAll(".rz-switch")[2].ClassName);
            // The third band was never given an end, so it keeps the default 99999999.
            Assert.Equal(new[] { "1000.00", "5000.00", "99999999.00" }, edit.FindAll("input[name=EndValue]").Select(i => i.GetAttribute("value")));
            Assert.Equal("30.00", edit.FindAll("input[name=Cost]")[2].GetAttribute("value"));
        }

        [Fact]
        public void CardCost_band_starts_follow_the_previous_end()
        {
            using var ctx = new ClientContext(server);
            var bands = new List<BillingItem>();
            // The component writes into bands itself, so the list is read directly instead of the
            // markup.
            var card = ctx.Render<CardCost>(p => p.Add(x => x.Data, bands).Add(x => x.UseDecimal, true));
            IElement AddRow() => card.FindAll("button").First(b => b.TextContent.Trim() == "add");
            AddRow().Click();
            card.Find("input[name=EndValue]").Change("100");
            AddRow().Click();
            AddRow().Click();
            // Trace: the first band starts at 0 and is given end 100; the second starts at that
            // end and gets the default end 99999999; the third starts at the second's end,
            // 99999999, and ends there too.
            Assert.Equal(new[] { (0m, 100m), (100m, 99999999m), (99999999m, 99999999m) }, bands.Select(b => (b.Start, b.End)));

            // Moving the second end to 250 moves the third start with it, while the first two
            // starts stay 0 and 100.
            card.FindAll("input[name=EndValue]")[1].Change("250");
            Assert.Equal(new[] { 0m, 100m, 250m }, bands.Select(b => b.Start));
        }
    }
}
