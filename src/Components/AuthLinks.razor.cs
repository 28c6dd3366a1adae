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
    /// <summary>
    /// Header links that change with sign-in state: user details and account, logout and version
    /// buttons when authorised, and a single login button otherwise.
    /// </summary>
    public class AuthLinks: ComponentBase
    {

        /// <summary>
        /// Holds the name button so the organisation tooltip can anchor to it; it is filled by the
        /// element reference capture during render.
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

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<AuthorizeView>(0);
            __builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => __builder2 =>
            {
                __builder2.OpenComponent<RadzenRow>(2);
                __builder2.AddAttribute(3, "Gap", "1rem");
                __builder2.AddAttribute(4, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<RadzenColumn>(5);
                    __builder3.AddAttribute(6, "Size", (int?)2);
                    __builder3.AddAttribute(7, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<RadzenStack>(8);
                        __builder4.AddAttribute(9, "Orientation", Orientation.Horizontal);
                        __builder4.AddAttribute(10, "AlignItems", AlignItems.Center);
                        __builder4.AddAttribute(11, "Gap", "0.2rem");
                        __builder4.AddAttribute(12, "Wrap", FlexWrap.NoWrap);
                        __builder4.AddAttribute(13, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenElement(14, "button");
                            // The name button is hidden, not left out, when there is no user name,
                            // so the element reference and its tooltip handler stay in place.
                            __builder5.AddAttribute(15, "hidden", string.IsNullOrEmpty(GetUserName(context)));
                            // The tooltip shows the organisation on the left of the button; its
                            // text comes from the authentication service, not from the token
                            // claims.
                            __builder5.AddAttribute(16, "onmouseenter", EventCallback.Factory.Create<EventArgs>(this, args => ShowTooltip(htmlButton, context, new TooltipOptions() { Position = TooltipPosition.Left })));
                            __builder5.AddElementReferenceCapture(17, value => htmlButton = value);
                            __builder5.AddContent(18, GetUserName(context));
                            __builder5.AddMarkupContent(19, "<br>");
                            __builder5.AddContent(20, GetName(context));
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(21, "\r\n\r\n                    ");
                            __builder5.OpenElement(22, "button");
                            __builder5.AddAttribute(23, "class", "btn btn-sm btn-primary text-white");
                            __builder5.AddAttribute(24, "title", "Account");
                            __builder5.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AccountClick));
                            __builder5.AddMarkupContent(26, "<span class=\"oi oi-key\"></span>");
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(27, "\r\n                    ");
                            __builder5.OpenElement(28, "button");
                            __builder5.AddAttribute(29, "class", "btn btn-sm btn-danger");
                            __builder5.AddAttribute(30, "title", "Logout");
                            __builder5.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LogoutClick));
                            __builder5.AddMarkupContent(32, "<span class=\"oi oi-account-logout\"></span>");
                            __builder5.CloseElement();
                            __builder5.AddMarkupContent(33, "\r\n                    ");
                            __builder5.OpenElement(34, "button");
                            __builder5.AddAttribute(35, "class", "btn btn-sm btn-info");
                            __builder5.AddAttribute(36, "title", "About");
                            __builder5.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AboutClick));
                            __builder5.AddMarkupContent(38, "<span class=\"oi oi-info\"></span>");
                            __builder5.CloseElement();
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(39, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => __builder2 =>
            {
                __builder2.OpenElement(40, "button");
                __builder2.AddAttribute(41, "class", "btn btn-sm btn-success");
                __builder2.AddAttribute(42, "title", "Login");
                __builder2.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginClick));
                __builder2.AddMarkupContent(44, "<span class=\"oi oi-account-login\"></span>");
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Navigation does not force a reload, so the client-side router handles the login page.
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
        
        /// <summary>
        /// An empty organisation still opens a tooltip, only with no text in it.
        /// </summary>
        private void ShowTooltip(ElementReference elementReference, AuthenticationState context, TooltipOptions options = null) => tooltipService.Open(elementReference, GetOrganization(context), options);

        /// <summary>
        /// The dialog title and version label are Greek, like the rest of the interface.
        /// </summary>
        protected async Task AboutClick(MouseEventArgs args)
        {
            DialogService.Alert("Εκδοση " + GetAssemblyVersion(), @"Πληροφορίες",
                new AlertOptions() { OkButtonText = "OK" });

        }

        /// <summary>
        /// Falls back to "0.0" if reading the assembly version throws, for example when the version
        /// is null.
        /// </summary>
        public static string GetAssemblyVersion()
        {
            try
            {
                return typeof(Program).Assembly.GetName().Version.ToString();
            }
            catch (Exception)
            {
                return ("0.0");
            }
        }

        /// <summary>
        /// Reads the NameIdentifier claim and shows it as the second line under the user name; it
        /// returns empty when there is no login or no claim.
        /// </summary>
        protected string GetName(AuthenticationState context)
        {
            // The login check goes through the authentication service rather than the
            // AuthorizeView context, so the two can disagree; when they do, an empty string is
            // returned.
            if (!AuthHelper.IsUserLoggedIn(AuthenticationService)) { return ""; }
            var loggedInClaims = context.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier.ToString());
            return loggedInClaims == null ? string.Empty : loggedInClaims.Value.ToString();
        }
        protected string GetUserName(AuthenticationState context)
        {
            if (!AuthHelper.IsUserLoggedIn(AuthenticationService)) { return ""; }
            var loggedInClaims = context.User.FindFirst(System.Security.Claims.ClaimTypes.Name.ToString());
            return loggedInClaims == null ? string.Empty : loggedInClaims.Value.ToString();
        }
        /// <summary>
        /// Takes its value from the stored auth user rather than from the claims in the context,
        /// which is why the context argument is not read.
        /// </summary>
        protected string GetOrganization(AuthenticationState context)
        {
            if (!AuthHelper.IsUserLoggedIn(AuthenticationService)) { return ""; }
            return AuthenticationService.AuthUser == null ? string.Empty : AuthenticationService.AuthUser.OrganizationName;
        }
    }
}
