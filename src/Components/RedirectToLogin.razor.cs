/*
 * Sends the user away as soon as it initializes: to Login when IsAuthenticated is false, otherwise
 * to Unauthorized.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace Billing.Client.Components
{
    public class RedirectToLogin : ComponentBase
    {
        [Parameter]
        public bool IsAuthenticated { get; set; }

        [Inject]
        private NavigationManager UriHelper { get; set; }

        
        /// <summary>
        /// Both calls pass forceLoad true, so the browser fully reloads at the new address; the
        /// relative paths resolve against the app's base URI.
        /// </summary>
        protected override void OnInitialized()
        {
            if (!IsAuthenticated)
            {
                UriHelper.NavigateTo("Login", true);
            }
            else
            {
                UriHelper.NavigateTo("Unauthorized", true);
            }
        }
    }
}
