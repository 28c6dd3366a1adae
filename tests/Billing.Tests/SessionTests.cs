/*
 * Checks the client's session handling against a ServerFixture server: the login and logout pages,
 * the MainLayout header, restoring a stored token, token refresh, the 401 redirect, and the
 * notices shown when the server is gone. Every test builds its own ClientContext, so storage,
 * request headers and navigation start empty. Some tests sign in through the service and others
 * through the login form. Two tests start a server of their own: one with one-minute tokens, and
 * one that is stopped partway through.
 */
using System.Net.Http.Headers;
using Billing.Client.Auth;
using Billing.Client.HttpRepository;
using Billing.Client.Pages;
using Index = Billing.Client.Pages.Index;
using Billing.Client.Pages.Bank;
using Billing.Client.Pages.Offers;
using Billing.Client.Pages.Payments;
using Billing.Client.Pages.Users;
using Billing.Client.Pages.VelverenApplications;
using Billing.Client.Shared;
using Billing.Shared.DataTranferObjects;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Xunit;

namespace Billing.Tests
{
    /// <summary>Jobs 1-5 and 14: home, sign-in and sign-out, the session, registration, profile.</summary>
    public class SessionTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The server is shared by the whole class.
        /// </summary>
        private readonly ServerFixture server;

        public SessionTests(ServerFixture server) => this.server = server;

        /// <summary>Fills in and submits the login page as a user would.</summary>
        private static IRenderedComponent<Microsoft.AspNetCore.Components.Authorization.CascadingAuthenticationState> SubmitLogin(ClientContext ctx, string userName, string password)
        {
            // Nothing here waits, so callers wait for the outcome they expect.
            var login = ctx.RenderPage<Billing.Client.Pages.Account.Login>();
            login.Find("input[name=UserName]").Change(userName);
            login.Find("input[name=Password]").Change(password);
            login.Find("form").Submit();
            return login;
        }

        [Fact]
        public void Home_logs_out_a_visitor_without_a_session()
        {
            using var ctx = new ClientContext(server);
            var page = ctx.RenderPage<Index>();
            // Without a stored token, the home page sends the visitor to the login page.
            page.WaitForAssertion(() => Assert.EndsWith("/login", ctx.Uri));
        }

        [Fact]
        public async Task Home_keeps_a_signed_in_user()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var page = ctx.RenderPage<Index>();
            // A signed-in user sees no prompt to sign in.
            Assert.DoesNotContain("Εισέλθετε", page.Markup);
            Assert.DoesNotContain("/login", ctx.Uri);
        }

        [Fact]
        public void Login_page_signs_in_and_the_header_shows_the_user_and_the_menu()
        {
            using var ctx = new ClientContext(server);
            var visitor = ctx.RenderPage<MainLayout>();
            // A visitor's header has the Login link but no payments menu.
            visitor.WaitForAssertion(() => Assert.Contains("title=\"Login\"", visitor.Markup));
            Assert.DoesNotContain("Πληρωμές", visitor.Markup);
            var login = SubmitLogin(ctx, "kyd", "kyd123");
            // A successful sign-in leads to the site root.
            login.WaitForAssertion(() => Assert.Equal("http://localhost/", ctx.Uri), TimeSpan.FromSeconds(10));

            // The layout is rendered again so that it picks up the new authentication state.
            var header = ctx.RenderPage<MainLayout>();
            header.WaitForAssertion(() => Assert.Contains("kyd", header.Markup));
            Assert.Contains("Πληρωμές", header.Markup);
            // AuthUser carries the organization name from the sign-in answer.
            Assert.Equal("ΚΥΔ Λάρισας", ctx.Get<IAuthenticationService>().AuthUser.OrganizationName);
        }

        [Theory]
        [InlineData("admin", "wrong")]
        [InlineData("blocked", "blocked123")]
        public void Login_page_shows_the_servers_message_when_sign_in_is_refused(string userName, string password)
        {
            using var ctx = new ClientContext(server);
            var login = SubmitLogin(ctx, userName, password);
            // Both a wrong password and a blocked account show an alert and set no user. The
            // page's own generic failure text must not be what is shown.
            login.WaitForAssertion(() => Assert.Contains("rz-alert", login.Markup), TimeSpan.FromSeconds(10));
            Assert.Null(ctx.Get<IAuthenticationService>().AuthUser);
            Assert.DoesNotContain("Η είσοδος απέτυχε.", login.Markup);
        }

        [Fact]
        public async Task Logout_page_clears_the_session()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var page = ctx.RenderPage<Billing.Client.Pages.Account.Logout>();
            page.WaitForAssertion(() => Assert.EndsWith("/login", ctx.Uri));
            // Logging out removes the stored token, and the state provider then reports an
            // anonymous user.
            Assert.Null(await ctx.Get<ILocalStorageService>().GetItemAsync<string>("authToken"));
            var state = await ctx.Get<AuthenticationStateProvider>().GetAuthenticationStateAsync();
            Assert.False(state.User.Identity.IsAuthenticated);
        }

        [Fact]
        public async Task A_reload_restores_the_signed_in_state_from_the_stored_token()
        {
            using var first = new ClientContext(server);
            await first.SignIn("employee", "employee123");

            using var reloaded = new ClientContext(server);
            // The second context takes the first one's storage, and this later registration is the
            // one resolved. Only the stored tokens carry over, as a page reload would keep them.
            reloaded.Services.AddSingleton(first.Get<ILocalStorageService>());
            var profile = reloaded.RenderPage<Profile>();
            profile.WaitForAssertion(() => Assert.Contains("employee", profile.Markup));
            // The profile shows the full name loaded for the restored user.
            Assert.Contains("Νικόλαος Δημητρίου", profile.Markup);
        }

        [Fact]
        public async Task Claims_page_lists_the_tokens_claims()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            var claims = ctx.RenderPage<ClaimsPrincipalData>();
            claims.Find("button").Click();
            // The list shows each claim as "type: value", so the role claim appears with its full
            // type URI.
            claims.WaitForAssertion(() => Assert.Contains("http://schemas.microsoft.com/ws/2008/06/identity/claims/role: Administrator", claims.Markup));
            Assert.Contains("Viewer", claims.Markup);
        }

        [Fact]
        public async Task A_token_far_from_expiry_is_not_refreshed()
        {
            using var ctx = new ClientContext(server);
            await ctx.SignIn("admin", "admin123");
            // Returns an empty string when the token is not refreshed.
            Assert.Equal(string.Empty, await ctx.Get<RefreshTokenService>().TryRefreshToken());
        }

        [Fact]
        public async Task A_token_near_expiry_is_refreshed_before_a_request()
        {
            // With one-minute tokens, a fresh token is already close to expiry.
            using var shortTokens = new ServerFixture(("Jwt:Minutes", "1"));
            using var ctx = new ClientContext(shortTokens);
            var signedIn = await ctx.SignIn("admin", "admin123");
            // This hooks the interceptor into requests, so the next call refreshes the token
            // first.
            ctx.Get<HttpInterceptorService>().RegisterEvent();

            await ctx.Get<IUserHttpRepository>().GetUsers();

            var storage = ctx.Get<ILocalStorageService>();
            // The refresh token is replaced, and the request header carries the new stored token.
            Assert.NotEqual(signedIn.RefreshToken, await storage.GetItemAsync<string>("refreshToken"));
            Assert.Equal(await storage.GetItemAsync<string>("authToken"), ctx.Get<HttpClient>().DefaultRequestHeaders.Authorization.Parameter);
        }

        [Fact]
        public async Task A_401_answer_leads_to_the_unauthorized_page()
        {
            using var ctx = new ClientContext(server);
            var signedIn = await ctx.SignIn("admin", "admin123");
            ctx.Get<HttpInterceptorService>().RegisterEvent();
            // Appending a character spoils the token, so the server answers 401.
            ctx.Get<HttpClient>().DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", signedIn.Token + "x");

            // The call fails and the interceptor navigates to the unauthorized page.
            await Assert.ThrowsAnyAsync<Exception>(() => ctx.Get<IUserHttpRepository>().GetUsers());
            Assert.EndsWith("/unauthorized", ctx.Uri);
        }

        /// <summary>The pages register the 401 redirect while they are open and release it when they close.</summary>
        [Theory]
        [InlineData(typeof(Offers))]
        [InlineData(typeof(Applications))]
        [InlineData(typeof(Users))]
        public async Task A_closed_page_leaves_no_401_redirect_behind(Type pageType)
        {
            using var ctx = new ClientContext(server);
            var signedIn = await ctx.SignIn("admin", "admin123");
            var page = Render(ctx, pageType);
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tr.rz-data-row")), TimeSpan.FromSeconds(10));
            // Disposing the page must release its 401 handler, so the later 401 leaves the address
            // alone.
            await ctx.DisposeComponentsAsync();
            ctx.Get<HttpClient>().DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", signedIn.Token + "x");

            await Assert.ThrowsAnyAsync<Exception>(() => ctx.Get<IUserHttpRepository>().GetUsers());
            Assert.DoesNotContain("/unauthorized", ctx.Uri);
        }

        /// <summary>An export or an upload that finds the server gone tells the user so.</summary>
        [Theory]
        [InlineData(typeof(Offers), "Export XLS", "Αδυναμία export")]
        [InlineData(typeof(Applications), "Export Δικαιώματα", "Αδυναμία export")]
        [InlineData(typeof(Users), "Export Χρηστών", "Αδυναμία export")]
        [InlineData(typeof(Payments), "Export XLS", "Αδυναμία export")]
        [InlineData(typeof(Payments), "-> Τράπεζα", "Αδυναμία αποστολής")]
        [InlineData(typeof(Bank), "Upload", "Αδυναμία αποστολής")]
        public async Task A_request_that_finds_the_server_gone_is_reported(Type pageType, string button, string message)
        {
            // This server is not under using, because the test stops it after the page has loaded.
            var gone = new ServerFixture();
            using var ctx = new ClientContext(gone);
            await ctx.SignIn("admin", "admin123");
            var page = Render(ctx, pageType);
            // The Bank page has no grid rows, so for it the wait passes at once.
            page.WaitForAssertion(() => Assert.True(pageType == typeof(Bank) || page.FindAll("tr.rz-data-row").Count > 0), TimeSpan.FromSeconds(10));
            if (pageType == typeof(Bank))
                page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("1;3;1.00", "answer.csv", contentType: "text/csv"));
            if (button == "-> Τράπεζα")
                page.Find("tr.rz-data-row td").Click();
            gone.Dispose();

            page.FindAll("button").Last(b => b.TextContent.Contains(button)).Click();
            // The notice draws nothing the page markup shows, so Until polls the notification list
            // for it.
            await ClientContext.Until(() => ctx.Get<NotificationService>().Messages.Any(m => m.Detail.StartsWith(message)));
        }

        private static IRenderedComponent<CascadingAuthenticationState> Render(ClientContext ctx, Type pageType) =>
            ctx.Render<CascadingAuthenticationState>(p => p.AddChildContent(b => { b.OpenComponent(0, pageType); b.CloseComponent(); }));

        [Fact]
        public async Task RegisterUser_adds_a_user_once()
        {
            using var ctx = new ClientContext(server);
            var user = new UserForRegistrationDto { UserName = "newcomer", Name = "Νέος Χρήστης", Email = "n@example.gr", Password = "pass1234", ConfirmPassword = "pass1234", OrganizationId = 1 };
            var auth = ctx.Get<IAuthenticationService>();

            Assert.True((await auth.RegisterUser(user)).IsSuccessfulRegistration);
            var again = await auth.RegisterUser(user);
            // Registering the same user a second time fails and reports errors.
            Assert.False(again.IsSuccessfulRegistration);
            Assert.NotEmpty(again.Errors);
        }

        [Fact]
        public void Report_error_page_shows_the_code_and_description()
        {
            using var ctx = new ClientContext(server);
            var page = ctx.Render<ReportError>(p => p.Add(x => x.ErrorCode, 404).Add(x => x.ErrorDescription, "<missing>"));
            Assert.Contains("404", page.Markup);
            // The description is HTML-encoded in the markup, so "<missing>" appears as
            // "&lt;missing&gt;".
            Assert.Contains("&lt;missing&gt;", page.Markup);
        }
    }
}
