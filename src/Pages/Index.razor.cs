/*
 * Renders the site's home page as a hand-built Blazor render tree and, on first initialization,
 * calls Logout when AuthHelper does not report the user as logged in. The page shows a title, a
 * row with a logo column and a welcome heading, a sign-in prompt for users who are not authorized,
 * a footer and an update detector. AuthorizeView reads the cascading authentication state to
 * choose which of its branches to render.
 */
using Billing.Client.Helpers;
using Billing.Client.HttpRepository;
using Billing.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen.Blazor;
using System.Threading.Tasks;

namespace Billing.Client.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        [CascadingParameter]
        public Task<AuthenticationState> AuthState { get; set; }

        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        public IAuthenticationService AuthenticationService { get; set; }

        /// <summary>
        /// Runs once before the first render.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {     
            if (!AuthHelper.IsUserLoggedIn(AuthenticationService))
            {               
                AuthenticationService.Logout();
            }
        }

        /// <summary>
        /// The integer passed with each builder call is a fixed sequence number that Blazor's
        /// diffing uses to match frames between renders, so the numbers must stay constant and
        /// unique within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                title.AddMarkupContent(2, "Αρχική")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n\r\n");

            builder.OpenComponent<RadzenRow>(4);
            builder.AddAttribute(5, "Gap", "2rem");
            builder.AddAttribute(6, "class", "align-content-lg-center");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(8);
                // Both columns use size 5 of Radzen's 12-unit grid, which leaves 2 units of the
                // row unused.
                row.AddAttribute(9, "Size", (int?)5);
                row.AddAttribute(10, "ChildContent", (RenderFragment)(logoColumn =>
                    logoColumn.AddMarkupContent(11, "<img src=\"images/logo_vertical.png\" alt=\"Logo\" class=\"align-content-lg-center\" style=\"width:80%\">")));
                row.CloseComponent();
                row.AddMarkupContent(12, "\r\n\r\n    ");

                row.OpenComponent<RadzenColumn>(13);
                row.AddAttribute(14, "Size", (int?)5);
                row.AddAttribute(15, "class", "align-content-lg-center");
                row.AddAttribute(16, "ChildContent", (RenderFragment)(welcomeColumn =>
                    welcomeColumn.AddMarkupContent(17, "<h3>\r\n            Καλώς ήρθατε στην εφαρμογή υπολογισμού διαμόρφωσης τιμοκαταλόγων\r\n            και παροχής προσφορών προς τους δικαιούχους.\r\n        </h3>")));
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\r\n\r\n");

            builder.OpenComponent<AuthorizeView>(19);
            // Authorized users get an empty fragment, so this block adds nothing to the page once
            // they are signed in.
            builder.AddAttribute(20, "Authorized", (RenderFragment<AuthenticationState>)(state => authorized => { }));
            // Users who are not authorized get a heading whose link goes to the Login route.
            builder.AddAttribute(21, "NotAuthorized", (RenderFragment<AuthenticationState>)(state => notAuthorized =>
                notAuthorized.AddMarkupContent(22, "<h4><a href=\"Login\">Εισέλθετε</a> στην εφαρμογή για να προχωρήσετε.\r\n        </h4>")));
            builder.CloseComponent();
            builder.AddMarkupContent(23, "\r\n\r\n\r\n");

            builder.OpenComponent<SiteFooter>(24);
            builder.CloseComponent();
            builder.AddMarkupContent(25, "\r\n");

            // Rendered last and with no parameters.
            builder.OpenComponent<UpdateAvailableDetector>(26);
            builder.CloseComponent();
        }
    }
}
