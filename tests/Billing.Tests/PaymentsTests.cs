/*
 * Drives the client's payment pages (EditPayment, the Payments list and Bank) against the server
 * that ServerFixture starts, and checks both what the pages render and what the server then
 * stores. Each test signs in through ClientContext, renders a page and clicks or types the way a
 * user would. Data comes from the edit form or from Create, which posts a 100.00 payment through
 * IPaymentHttpRepository; Find reads it back with GetPayments. Edit places a RadzenDialog beside
 * the page, so confirmation and error dialogs land in the same markup. The whole class shares one
 * server, so most tests build tax numbers from their own prefix and parameters to keep their rows
 * apart.
 */
using System.Net.Http.Json;
using AngleSharp.Dom;
using Billing.Client.HttpRepository;
using Billing.Client.Pages.Payments;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using static Billing.Shared.Payments.PaymentCategory;
using static Billing.Shared.Payments.PaymentState;
using static Billing.Shared.Payments.PaymentType;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using Xunit;
using BankPage = Billing.Client.Pages.Bank.Bank;
using PaymentsPage = Billing.Client.Pages.Payments.Payments;

namespace Billing.Tests
{
    /// <summary>Jobs 11 and 12: payments (list, edit, remainder) and the bank.</summary>
    public class PaymentsTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Create puts this IBAN on every payment. The Save theory expects the edit page to show
        /// it, and to refuse it only for the payment-order and custom types in created state.
        /// </summary>
        private const string BadIban = "GR1601101250000000012300695";
        /// <summary>
        /// Find(Row) returns the first data row of the page's grid, so list assertions look at
        /// whichever payment the grid shows first.
        /// </summary>
        private const string Row = "div.col-md-12 > div.rz-data-grid > div.rz-data-grid-data > table > tbody > tr.rz-data-row";
        /// <summary>
        /// Used for every WaitForAssertion here, because each step waits on real HTTP round trips
        /// to the fixture server.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// There is one server per test class, so payments saved by one test stay visible to the
        /// others.
        /// </summary>
        private readonly ServerFixture server;

        public PaymentsTests(ServerFixture server) => this.server = server;

        [Fact]
        public async Task New_payment_filled_from_the_offer_is_saved_and_sent_to_the_bank()
        {
            using var ctx = await SignedIn("admin");
            // An id of 0 opens the page for a new payment.
            var edit = Edit(ctx, 0);
            Type(edit, "TaxNumber", "726894692");
            // Typing the tax number makes the page fill the name and lines from the server.
            // Amounts reads the lines, then the total, so 87.25 + 20 gives 107.25.
            edit.WaitForAssertion(() => Assert.Equal(new[] { 87.25m, 20m, 107.25m }, Amounts(edit)), Wait);
            Assert.Equal("Νικολάου Βασίλειος", edit.Find("input[name=Name]").GetAttribute("value"));
            Choose(edit, "Οικολογικό Σχήμα 6.1");
            edit.Find("form").Submit();
            // The click is retried until the confirmation dialog has rendered its button. Clicking
            // it ends the save and the navigation.
            edit.WaitForAssertion(() => Button(edit, "Εντάξει").Click(), Wait);
            edit.WaitForAssertion(() => Assert.EndsWith("/payments", ctx.Uri), Wait);

            // The list is rendered in the same context, so it uses the same signed-in HttpClient.
            var list = ctx.RenderPage<PaymentsPage>();
            list.WaitForAssertion(() => Assert.Contains("726894692", list.Find(Row).TextContent), Wait);
            // Clicking the first cell selects the row that the bank button acts on.
            list.Find(Row + " td").Click();
            Button(list, "-> Τράπεζα").Click();
            // Once the payment is sent, the first row no longer shows its amount. The stored
            // record is then checked through the repository.
            list.WaitForAssertion(() => Assert.DoesNotContain("107.25", list.Find(Row).TextContent), Wait);
            var saved = (await Find(ctx, "726894692")).Results[0];
            Assert.Equal((107.25m, PAYMENT_CATEGORY_ECO61, STATE_EXECUTED), (saved.Amount, saved.PaymentCategory, saved.PaymentState));
        }

        [Fact]
        public async Task Bank_sql_and_csv_answer_complete_a_payment_whose_remainder_becomes_a_payment()
        {
            // The context is built by hand, not through SignedIn, so the bank repository can be
            // replaced before anything resolves it.
            using var ctx = new ClientContext(server);
            UploadParts uploads = null;
            // This registration comes after ConfigureServices, so it is the one resolved. The
            // factory keeps the instance in uploads, which lets the test read the multipart part
            // names the page sent.
            ctx.Services.AddScoped<IBankHttpRepository>(sp => uploads = new(sp.GetRequiredService<HttpClient>(), sp.GetRequiredService<NavigationManager>()));
            await ctx.SignIn("admin", "admin123");
            // This is an executed economic order of 100.00 in category 1.
            var id = await Create(ctx, "admin", "310000001", PAYMENT_TYPE_ECONOMIC_ORDER, STATE_EXECUTED, 1);
            var bank = ctx.RenderPage<BankPage>();
            Button(bank, "SQL").Click();
            // In Loose mode the downloadFile call is only recorded. Its second argument, read as a
            // string, must hold the procedure call with this id and tax number.
            bank.WaitForAssertion(() => Assert.Contains($"EXECUTE billing_payment({id}, '310000001'", ctx.JSInterop.Invocations["downloadFile"].Last().Arguments[1] as string), Wait);

            // The answer has two lines: the first pays 60.00, and the second uses state 9.
            bank.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText($"{id};3;60.00\n{id};9;1", "answer.csv", contentType: "text/csv"));
            Button(bank, "Upload").Click();
            bank.WaitForAssertion(() => Assert.Equal("Γραμμή 2: άγνωστη κατάσταση 9.", Assert.Single(ctx.Get<NotificationService>().Messages).Detail), Wait);
            // There is exactly one upload, with a single part named "content".
            Assert.Equal(["content"], Assert.Single(uploads.Names));
            var repo = ctx.Get<IPaymentHttpRepository>();
            var paid = await repo.GetPayment(id);
            // The accepted line leaves 100 − 60.00 = 40 as remainder and the state at
            // STATE_COMPLETE.
            Assert.Equal((STATE_COMPLETE, 40m), (paid.PaymentState, paid.Remainder));

            var edit = Edit(ctx, id);
            // "Υπόλοιπο" turns the remainder into a new payment, which the dialog's "Εντάξει" then
            // confirms.
            edit.WaitForAssertion(() => Button(edit, "Υπόλοιπο").Click(), Wait);
            edit.WaitForAssertion(() => Button(edit, "Εντάξει").Click(), Wait);
            edit.WaitForAssertion(() => Assert.EndsWith("/payments", ctx.Uri), Wait);
            // The payment now has exactly one child payment, carrying the 40 remainder.
            Assert.Equal(40m, Assert.Single((await repo.GetPayment(id)).ChildPayments).Amount);
        }

        [Theory]
        [InlineData(PAYMENT_TYPE_PAYMENT_ORDER, STATE_CREATED, 1, "IBAN")]
        [InlineData(PAYMENT_TYPE_PAYMENT_CUSTOM, STATE_CREATED, 1, "IBAN")]
        [InlineData(PAYMENT_TYPE_PAYMENT_ORDER, STATE_MINOR_ERROR, 1, null)]
        [InlineData(PAYMENT_TYPE_ECONOMIC_ORDER, STATE_CREATED, 1, null)]
        [InlineData(PAYMENT_TYPE_ECONOMIC_ORDER, STATE_CREATED, 0, "Κατηγορία")]
        public async Task Save_refuses_a_foreign_IBAN_on_payment_orders_and_an_unknown_category(short type, short state, short category, string refusal)
        {
            using var ctx = await SignedIn("admin");
            // The tax number is built from the row's type, state and category, so each InlineData
            // row gets its own payment.
            var id = await Create(ctx, "admin", $"32{type}{state}{category}0000", type, state, category);
            var edit = Edit(ctx, id);
            // The IBAN appears only after the payment has loaded, so the submit waits for it.
            edit.WaitForAssertion(() => Assert.Contains(BadIban, edit.Markup), Wait);
            edit.Find("form").Submit();
            // A null refusal means the save goes through and the page returns to the list.
            if (refusal == null)
            {
                edit.WaitForAssertion(() => Assert.EndsWith("/payments", ctx.Uri), Wait);
                return;
            }
            // A refused save shows a dialog naming the problem and stays on the edit page.
            edit.WaitForAssertion(() => Assert.Contains(refusal, edit.Find(".rz-dialog").TextContent), Wait);
            Assert.DoesNotContain("/payments", ctx.Uri);
        }

        [Theory]
        [InlineData("726894692", true)]
        [InlineData("330000001", false)]
        public async Task A_new_payment_asks_first_only_when_its_tax_number_has_payments(string tax, bool asks)
        {
            using var ctx = await SignedIn("admin");
            // This counts the payments the tax number has before the new one is added.
            var before = (await Find(ctx, tax)).Count;
            var edit = Edit(ctx, 0);
            Type(edit, "TaxNumber", tax);
            // IBAN and category are filled so that the form can reach the save step without the
            // tax number supplying them.
            Type(edit, "Iban", "GR0000");
            Choose(edit, "Λοιπά");
            // The submit waits for the confirmation: it ends once the dialog is answered.
            var submitted = edit.Find("form").SubmitAsync();
            // A tax number with existing payments brings up a confirmation. "'Ακυρο" ends the
            // submit with nothing saved and no save-failure message.
            if (asks)
            {
                edit.WaitForAssertion(() => Button(edit, "'Ακυρο").Click(), Wait);
                await submitted;
                Assert.Equal(before, (await Find(ctx, tax)).Count);
                Assert.DoesNotContain("Αδυναμία αποθήκευσης εγγραφής", edit.Markup);
                return;
            }
            // A tax number without payments saves at once, leaving exactly one payment in category
            // OTHER.
            edit.WaitForAssertion(() => Assert.EndsWith("/payments", ctx.Uri), Wait);
            var created = Assert.Single((await Find(ctx, tax)).Results);
            Assert.Equal(PAYMENT_CATEGORY_OTHER, created.PaymentCategory);
        }

        [Fact]
        public async Task A_plain_administrator_opens_a_new_payment()
        {
            using (var admin = await SignedIn("admin"))
            {
                // SignedIn("plain") uses the password "plain123", following the user+"123" rule
                // that every sign-in in this class relies on.
                var user = new UserDto { UserName = "plain", IsAdmin = true, IsAuthorized = true, Password = "plain123", ConfirmPassword = "plain123" };
                (await admin.Get<IUserHttpRepository>().CreateUser(user)).EnsureSuccessStatusCode();
            }
            using var ctx = await SignedIn("plain");
            var list = ctx.RenderPage<PaymentsPage>();
            list.WaitForAssertion(() => Button(list, "Νέα Πληρωμή").Click(), Wait);
            // For this user, "Νέα Πληρωμή" leads to the edit page for a new payment (id 0).
            list.WaitForAssertion(() => Assert.EndsWith("/payment-edit/0", ctx.Uri), Wait);
        }

        [Theory]
        [InlineData("340000005", 5, 50)]
        [InlineData("340000100", 100, 300)]
        public async Task ECO_lines_are_clamped_and_PAG_is_a_percentage(string tax, decimal hectares, decimal eco61)
        {
            using var ctx = await SignedIn("admin");
            // The offer gives the tax number its name and cultivation area, which the ECO lines
            // are worked out from.
            await ctx.Get<IOfferHttpRepository>().CreateOffer(new OfferDto { PricelistId = 1, ApplicationSummary = new ApplicationSummaryDto { Tax_number = tax, Name = "Δοκιμή", FieldsTotalCultivationArea = hectares } });
            var edit = Edit(ctx, 0);
            Type(edit, "TaxNumber", tax);
            edit.WaitForAssertion(() => Assert.Equal("Δοκιμή", edit.Find("input[name=Name]").GetAttribute("value")), Wait);
            // Each pass adds a line and picks the last list item whose label starts with the code
            // followed by "-".
            foreach (var code in new[] { "ECO61", "ECO74", "PAG" })
            {
                Button(edit, "add").Click();
                edit.WaitForAssertion(() => edit.FindAll($"li[aria-label^='{code}-']").Last().Click(), Wait);
            }
            // For 5 hectares the lines are ECO61 50, ECO74 30, PAG (50+30)×0.10 = 8, and a total
            // of 88. For 100 hectares they are 300, 30, 33 and 363.
            var pag = (eco61 + 30m) * 0.10m;
            edit.WaitForAssertion(() => Assert.Equal(new[] { eco61, 30m, pag, eco61 + 30m + pag }, Amounts(edit)), Wait);
        }

        [Theory]
        [InlineData(PAYMENT_TYPE_PAYMENT_ORDER, STATE_CREATED, "1|0|5", true)]
        [InlineData(PAYMENT_TYPE_ECONOMIC_ORDER, STATE_CREATED, "1|0", true)]
        [InlineData(PAYMENT_TYPE_PAYMENT_ORDER, STATE_COMPLETE, "", true)]
        [InlineData(PAYMENT_TYPE_PAYMENT_CUSTOM, STATE_DELETED, "1|0|5", false)]
        public async Task Selectable_states_and_types_follow_the_payment(short type, short state, string states, bool forthwith)
        {
            using var ctx = await SignedIn("admin");
            var id = await Create(ctx, "admin", $"35{type}{state}00000", type, state, 1);
            var edit = Edit(ctx, id);
            // The state list has rendered once the "Σφάλματα" item exists.
            edit.WaitForAssertion(() => Assert.NotEmpty(edit.FindAll("li[aria-label='Σφάλματα']")), Wait);
            // Takes the given codes in order, looks up each one's item by its name, keeps those
            // without rz-state-disabled and joins them with "|". The order of the codes therefore
            // fixes the expected string, e.g. "1|0|5".
            string Enabled(string[] names, params int[] codes) => string.Join("|", codes.Where(c => !edit.Find($"li[aria-label='{names[c]}']").ClassList.Contains("rz-state-disabled")));
            Assert.Equal(states, Enabled(PaymentHelper.PaymentStateNames, 1, 0, 5, 2, 3, 4));
            // Of types 2, 5 and 6, only 2 may be chosen, and only when forthwith is true;
            // otherwise none may.
            Assert.Equal(forthwith ? "2" : "", Enabled(PaymentHelper.PaymentTypeNames, 2, 5, 6));
        }

        [Theory]
        [InlineData("admin", "employee", 2, false)]
        [InlineData("employee", "employee", 2, true)]
        [InlineData("admin", "kyd", 1, true)]
        [InlineData("admin", "admin", 0, true)]
        public async Task Only_admins_office_admins_and_the_author_may_edit(string author, string user, int org, bool editable)
        {
            // The tax number is made from the name lengths and the organization: admin, employee
            // and 2 give "36"+"5"+"8"+"2"+"0000" = "365820000".
            var tax = $"36{author.Length}{user.Length}{org}0000";
            using (var authorCtx = await SignedIn(author))
            {
                // The payment is created while signed in as the author, for the given
                // organization.
                await Create(authorCtx, author, tax, PAYMENT_TYPE_ECONOMIC_ORDER, STATE_CREATED, 1, org);
            }
            using var ctx = await SignedIn(user);
            var list = ctx.RenderPage<PaymentsPage>();
            list.WaitForAssertion(() => Assert.Contains(tax, list.Find(Row).TextContent), Wait);
            // The row has a button only for users who may edit the payment.
            Assert.Equal(editable, list.Find(Row).QuerySelector("button") != null);
        }

        [Fact]
        public async Task Payments_are_paged_by_page_number()
        {
            using var ctx = await SignedIn("admin");
            // An empty tax filter lists every payment, 50 to a page.
            var first = await Find(ctx, "", 1);
            var second = await Find(ctx, "", 2);
            Assert.True(first.Count > 50);
            // Count is the total over all pages. The rows beyond the first 50 are expected to fit
            // on page two, and no id may appear on both pages.
            Assert.Equal(first.Count - 50, second.Results.Count);
            Assert.Empty(first.Results.Select(p => p.Id).Intersect(second.Results.Select(p => p.Id)));
        }

        /// <summary>
        /// Every account used here signs in with its name followed by "123".
        /// </summary>
        private async Task<ClientContext> SignedIn(string user)
        {
            var ctx = new ClientContext(server);
            await ctx.SignIn(user, user + "123");
            return ctx;
        }

        /// <summary>
        /// Filters only by tax number and page; the page size is fixed at 50.
        /// </summary>
        private static Task<PaymentPagingDto> Find(ClientContext ctx, string tax, int page = 1) =>
            ctx.Get<IPaymentHttpRepository>().GetPayments(0, tax, "", "", null, null, null, null, null, page, 50);

        /// <summary>A payment of 100.00 with a foreign IBAN, created through the client's repository.</summary>
        private static async Task<int> Create(ClientContext ctx, string user, string tax, short type, short state, short category, int org = 0)
        {
            // Amount and remainder start equal, so a payment applied later leaves amount minus
            // that payment as the remainder.
            var payment = new PaymentDto { Tax_number = tax, Name = user, Iban = BadIban, PaymentType = type, PaymentState = state, PaymentCategory = category, Amount = 100m, Remainder = 100m, OrganizationId = org };
            // A single line of 100 matches the payment's amount.
            payment.PaymentDetails.Items.Add(new PaymentLineDto { ServiceCode = "DIASRF", Amount = 100m });
            var response = await ctx.Get<IPaymentHttpRepository>().CreatePayment(payment);
            // The new id is read from the payment the server returns.
            return (await response.Content.ReadFromJsonAsync<PaymentDto>()).Id;
        }

        /// <summary>The bank repository of the program, keeping the part names of each upload.</summary>
        private class UploadParts(HttpClient http, NavigationManager navigation) : BankHttpRepository(http, navigation), IBankHttpRepository
        {
            /// <summary>
            /// Holds one array per upload: the names of its parts, in order.
            /// </summary>
            public List<string[]> Names { get; } = new();

            /// <summary>
            /// Because the class implements IBankHttpRepository again, calls made through the
            /// interface reach this method and not the base one it hides.
            /// </summary>
            public new Task<BankCsvResponseDto> UploadCsv(MultipartFormDataContent content)
            {
                // Names are taken from each part's Content-Disposition with the quotes trimmed; a
                // part without a name gives null.
                Names.Add(content.Select(part => part.Headers.ContentDisposition?.Name?.Trim('"')).ToArray());
                return base.UploadCsv(content);
            }
        }

        /// <summary>The edit page beside a dialog host, as MainLayout places them.</summary>
        private static IRenderedComponent<CascadingAuthenticationState> Edit(ClientContext ctx, int id) =>
            ctx.Render<CascadingAuthenticationState>(p => p.AddChildContent(b =>
            {
                // EditPayment comes first and the dialog host after it, so dialog buttons come
                // after page buttons in the markup.
                b.OpenComponent<EditPayment>(0); b.AddAttribute(1, "Id", id.ToString()); b.CloseComponent();
                b.OpenComponent<RadzenDialog>(2); b.CloseComponent();
            }));

        /// <summary>
        /// Change raises the input's change event. The lookup is retried until the input has
        /// rendered.
        /// </summary>
        private static void Type(IRenderedComponent<CascadingAuthenticationState> page, string name, string value) =>
            page.WaitForAssertion(() => page.Find($"input[name={name}]").Change(value), Wait);

        private static void Choose(IRenderedComponent<CascadingAuthenticationState> page, string item) =>
            page.WaitForAssertion(() => page.Find($"li[aria-label='{item}']").Click(), Wait);

        /// <summary>
        /// The last match wins, so a dialog's button is chosen over a page button with the same
        /// text. The match is on contained text, not on exact text.
        /// </summary>
        private static IElement Button(IRenderedComponent<CascadingAuthenticationState> page, string text) =>
            page.FindAll("button").Last(b => b.TextContent.Contains(text));

        /// <summary>Each line's amount, then the payment's total.</summary>
        private static decimal[] Amounts(IRenderedComponent<CascadingAuthenticationState> page) =>
            page.FindAll("input[name=Amount]").Select(i => decimal.Parse(i.GetAttribute("value"))).ToArray();
    }
}
