/*
 * Renders the sign-in area through AuthorizeView. Signed-in users see a name button plus account,
 * logout and about buttons in one horizontal stack; others see a single login button. Name values
 * come from the AuthenticationState that AuthorizeView passes as context, each gated by
 * AuthHelper.IsUserLoggedIn on the injected IAuthenticationService. The organization in the
 * tooltip comes from AuthenticationService.AuthUser instead of the claims. Clicks navigate within
 * the app to fixed routes, and the about button opens a dialog showing the assembly version.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Billing.Client.Helpers;
using Radzen;
using Radzen.Blazor;
using Billing.Client.Auth;
using Billing.Client.HttpRepository;

namespace Billing.Client.Components
{
    public class AuthLinks: ComponentBase
    {

        /// <summary>
        /// Filled by the element capture on the name button at each render and used as the tooltip
        /// anchor, so it points at a live element only once the authorized branch has rendered.
        /// </summary>
        private ElementReference htmlButton;

        [Inject]
        protected DialogService DialogService { get; set; }
        [Inject]
        private TooltipService tooltipService { get; set; }
        
         [Inject]
        public NavigationManager NavigationManager { get; set; }
        [Inject]
        public IAuthenticationService AuthenticationService { get; set; }

        /// <summary>
        /// Hand-written render tree: the integer in each call is a sequence number that must stay
        /// fixed for its source position so Blazor can diff renders. New elements therefore need
        /// new unique literal numbers, not reused or computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenComponent<RadzenRow>(2);
                authorized.AddAttribute(3, "Gap", "1rem");
                authorized.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(5);
                    row.AddAttribute(6, "Size", (int?)2);
                    row.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenStack>(8);
                        column.AddAttribute(9, "Orientation", Orientation.Horizontal);
                        column.AddAttribute(10, "AlignItems", AlignItems.Center);
                        column.AddAttribute(11, "Gap", "0.2rem");
                        column.AddAttribute(12, "Wrap", FlexWrap.NoWrap);
                        column.AddAttribute(13, "ChildContent", (RenderFragment)(stack =>
                        {
                            stack.OpenElement(14, "button");
                            // The name button is hidden when the Name claim is missing or when the
                            // login check fails, since GetUserName returns an empty string in both
                            // cases.
                            stack.AddAttribute(15, "hidden", string.IsNullOrEmpty(GetUserName(context)));
                            // Hovering the name button opens a tooltip to its left that shows the
                            // organization from GetOrganization.
                            stack.AddAttribute(16, "onmouseenter", EventCallback.Factory.Create<EventArgs>(this, args => ShowTooltip(htmlButton, context, new TooltipOptions() { Position = TooltipPosition.Left })));
                            stack.AddElementReferenceCapture(17, value => htmlButton = value);
                            stack.AddContent(18, GetUserName(context));
                            stack.AddMarkupContent(19, "<br>");
                            stack.AddContent(20, GetName(context));
                            stack.CloseElement();
                            stack.AddMarkupContent(21, "\r\n\r\n                    ");
                            stack.OpenElement(22, "button");
                            stack.AddAttribute(23, "class", "btn btn-sm btn-primary text-white");
                            stack.AddAttribute(24, "title", "Account");
                            stack.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AccountClick));
                            stack.AddMarkupContent(26, "<span class=\"oi oi-key\"></span>");
                            stack.CloseElement();
                            stack.AddMarkupContent(27, "\r\n                    ");
                            stack.OpenElement(28, "button");
                            stack.AddAttribute(29, "class", "btn btn-sm btn-danger");
                            stack.AddAttribute(30, "title", "Logout");
                            stack.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LogoutClick));
                            stack.AddMarkupContent(32, "<span class=\"oi oi-account-logout\"></span>");
                            stack.CloseElement();
                            stack.AddMarkupContent(33, "\r\n                    ");
                            stack.OpenElement(34, "button");
                            stack.AddAttribute(35, "class", "btn btn-sm btn-info");
                            stack.AddAttribute(36, "title", "About");
                            stack.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AboutClick));
                            stack.AddMarkupContent(38, "<span class=\"oi oi-info\"></span>");
                            stack.CloseElement();
                        }));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                authorized.CloseComponent();
            }));
            // Shown for an unauthenticated user; the context parameter is not used in this branch.
            builder.AddAttribute(39, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
                notAuthorized.OpenElement(40, "button");
                notAuthorized.AddAttribute(41, "class", "btn btn-sm btn-success");
                notAuthorized.AddAttribute(42, "title", "Login");
                notAuthorized.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginClick));
                notAuthorized.AddMarkupContent(44, "<span class=\"oi oi-account-login\"></span>");
                notAuthorized.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The navigation handlers pass forceLoad false, so the router switches pages inside the
        /// running app without a full reload; the actual login, logout or profile work happens on
        /// the page mapped to each route.
        /// </summary>
        protected async Task LoginClick(MouseEventArgs args)
        {
            NavigationManager.NavigateTo("/Login", false);
        }

        protected async Task LogoutClick(MouseEventArgs args)
        {
            NavigationManager.NavigateTo("/Logout", false);
        }
         
         
        protected async Task AccountClick(MouseEventArgs args)
        {
            NavigationManager.NavigateTo("/Profile", false);
        }
        
        private void ShowTooltip(ElementReference elementReference, AuthenticationState context, TooltipOptions options = null) => tooltipService.Open(elementReference, GetOrganization(context), options);

        protected async Task AboutClick(MouseEventArgs args)
        {
            DialogService.Alert("Εκδοση " + GetAssemblyVersion(), @"Πληροφορίες",
                new AlertOptions() { OkButtonText = "OK" });

        }

        /// <summary>
        /// Reads the version of the assembly that defines Program. Any exception, such as one from
        /// a null Version, becomes the fallback "0.0", so the about dialog still opens.
        /// </summary>
        public static string GetAssemblyVersion()
        {
            try
            {
                return typeof(Program).Assembly.GetName().Version.ToString();
            }
            catch (Exception)
            {
                return "0.0";
            }
        }

        /// <summary>
        /// Returns the value of the NameIdentifier claim, or an empty string when the login check
        /// fails or the claim is absent; FindFirst takes the first match if there are several.
        /// </summary>
        protected string GetName(AuthenticationState context)
        {
            if (!AuthHelper.IsUserLoggedIn(AuthenticationService)) { return ""; }
            var loggedInClaims = context.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier);
            return loggedInClaims == null ? string.Empty : loggedInClaims.Value;
        }
        protected string GetUserName(AuthenticationState context)
        {
            if (!AuthHelper.IsUserLoggedIn(AuthenticationService)) { return ""; }
            // Uses the Name claim, which the name button shows above the NameIdentifier value from
            // GetName.
            var loggedInClaims = context.User.FindFirst(System.Security.Claims.ClaimTypes.Name);
            return loggedInClaims == null ? string.Empty : loggedInClaims.Value;
        }
        protected string GetOrganization(AuthenticationState context)
        {
            if (!AuthHelper.IsUserLoggedIn(AuthenticationService)) { return ""; }
            // Unlike the two claim getters, this ignores the claims and reads the service's
            // AuthUser, returning an empty string when AuthUser is null.
            return AuthenticationService.AuthUser == null ? string.Empty : AuthenticationService.AuthUser.OrganizationName;
        }
    }
}
