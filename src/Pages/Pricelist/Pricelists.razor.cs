/*
 * Blazor page that lists pricelists in a Radzen data grid for users in the Viewer role. On
 * initialization it reads admin and role flags from the cascaded authentication state, registers
 * the interceptor event, and then loads pricelists through the repository. Add and edit clicks
 * navigate to other pages only for authenticated users. Delete asks for confirmation, calls the
 * repository, and then refreshes both the data and the grid. Dispose undoes the interceptor
 * registration made at startup.
 */
using Billing.Client.Helpers;
using Billing.Client.HttpRepository;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Billing.Client.Pages.Pricelist
{
    [Route("/pricelists")]
    [Authorize(Roles = "Viewer")]
    public partial class Pricelists
    {
        [CascadingParameter]
        public Task<AuthenticationState> AuthState { get; set; }
        [Inject] protected IJSRuntime JSRuntime { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected DialogService DialogService { get; set; }
        [Inject] protected TooltipService TooltipService { get; set; }
        [Inject] protected ContextMenuService ContextMenuService { get; set; }
        [Inject] protected NotificationService NotificationService { get; set; }
        [Inject] public IAuthenticationService AuthenticationService { get; set; }
        [Inject] public HttpInterceptorService Interceptor { get; set; }
        [Inject] public IPricelistHttpRepository PricelistRepo { get; set; }
            
        /// <summary>
        /// Holds the list from the last successful RefreshData. It is null until the first load
        /// succeeds, and a failed load keeps the earlier list.
        /// </summary>
        protected IEnumerable<PriceListModel> pricelists;
        protected RadzenDataGrid<PriceListModel> grid0;
        protected int count;
        /// <summary>
        /// Both flags are set once during initialization and are not re-evaluated when the
        /// authentication state changes later.
        /// </summary>
        protected bool UserIsAdmin = false;
        protected bool UserIsPELMELORAdmin = false;

        protected override async Task OnInitializedAsync()
        {
            if (await AuthHelper.IsAuthenticatedAsAdmin(AuthState))
                UserIsAdmin = true;

            if (await AuthHelper.IsAuthenticatedAsRole(AuthState, new[] { UserAuthHelper.PELMELORAdminRole}))
                UserIsPELMELORAdmin = true;

            // Registered before the first load and undone in Dispose, so the two calls must stay
            // paired.
            Interceptor.RegisterEvent();

            await RefreshData();
        }
             
        protected async Task RefreshData()
        {
            try
            {                
                var results = await PricelistRepo.GetPricelists();
                pricelists = results.ToList();
                // Count enumerates results again rather than the list built on the line above.
                count = results.Count();
            }
            catch (Exception ex)
            {                
                // The caught exception is not shown to the user. Only a generic message appears,
                // and pricelists and count keep their previous values.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = $"Unable to load Pricelists" });
            }
        }

        protected async Task Grid0LoadData(LoadDataArgs args)
        {
        }

        protected async Task AddButtonClick(MouseEventArgs args)
        {
            // If the user is not authenticated, the click does nothing and no message is shown.
            if (await AuthHelper.IsAuthenticated(AuthState))
                NavigationManager.NavigateTo("/pricelist-add", false, false);       
        }

        protected async Task EditRow(PriceListModel args)
        {
            if (await AuthHelper.IsAuthenticated(AuthState))
                NavigationManager.NavigateTo("/pricelist-edit/" + args.Id, false, false);
        }

        protected async Task GridDeleteButtonClick(MouseEventArgs args, PriceListModel pricelist)
        {
         
            try
            {
                // Confirm yields a nullable bool, so comparing with true treats both cancel and a
                // dismissed dialog as no.
                if (await DialogService.Confirm("Είστε σίγουρος ότι θέλετε να σβήσετε αυτη την εγγραφή ;", "Προσοχή", new ConfirmOptions() { OkButtonText = "Ενταξει", CancelButtonText = "Ακυρο" }) == true)
                {                    
                    var deleteResult = await PricelistRepo.DeletePricelist(pricelist.Id);

                    // A non-null result counts as success. A null result leaves the grid unchanged
                    // without any notification.
                    if (deleteResult != null)
                    {
                        // The bound data is replaced first so that the grid reload below redraws
                        // with the new list.
                        await RefreshData();
                        await grid0.Reload();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures from the dialog, the delete call, the refresh or the grid reload all
                // end up here.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Λάθος", Detail = $"Αδυναμία διαγραφής εγγραφής" });
            }
        }

        private async Task<bool> IsAuthenticated()
        {
            // Awaits the cascaded state and returns true only when an identity exists and reports
            // itself as authenticated.
            var user = (await AuthState).User;
            if (user.Identity != null && user.Identity.IsAuthenticated)
                return true;

            return false;
        }

        public void Dispose()
        {
            Interceptor.DisposeEvent();
        }
    }
}
