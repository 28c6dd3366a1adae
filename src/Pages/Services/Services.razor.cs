/*
 * Shows product services in a Radzen data grid and lets users add, edit and delete them through
 * dialogs, gated by administrator and KYDAdmin roles read from the cascading authentication state.
 * Initialization sets the role flags, registers the HTTP interceptor event and loads the list
 * through the repository. Each add, edit, delete or filter change reloads the list with
 * RefreshData and then calls Reload on the grid. Dispose unregisters the interceptor event that
 * initialization registered.
 */
using Billing.Client.HttpRepository;
using Billing.Shared.DataTranferObjects;
using Billing.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Billing.Client.Helpers;

namespace Billing.Client.Pages.Services
{
    [Route("/services")]
    public partial class Services : ComponentBase, IDisposable
    {
        protected IEnumerable<ProductServiceDto> services;
        /// <summary>
        /// Grid reference that every action handler reloads after refreshing the data.
        /// </summary>
        protected RadzenDataGrid<ProductServiceDto> grid0;
        protected int count;
        [CascadingParameter] public Task<AuthenticationState> AuthState { get; set; }
        [Inject] protected IJSRuntime JSRuntime { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected DialogService DialogService { get; set; }
        [Inject] protected TooltipService TooltipService { get; set; }
        [Inject] protected ContextMenuService ContextMenuService { get; set; }
        [Inject] protected NotificationService NotificationService { get; set; }
        [Inject] public HttpInterceptorService Interceptor { get; set; }
        [Inject] public IProductServiceHttpRepository ProductServiceRepo { get; set; }

        protected bool UserIsAdmin;
        protected bool UserIsKYDAdmin;
        protected bool AllowAddService;
        /// <summary>
        /// Passed to the repository on each load; the "AllServices" switch sets it.
        /// </summary>
        protected bool GetAllServices = false;

        protected override async Task OnInitializedAsync()
        {
            // is authenticated
            if (await AuthHelper.IsAuthenticatedAsAdmin(AuthState))
            {
                UserIsAdmin = true;
            }

            if (await AuthHelper.IsAuthenticatedAsRole(AuthState,
                    UserAuthHelper.KYDAdminRole))
            {
                UserIsKYDAdmin = true;
            }

            // Controls whether adding is offered: true when the user holds either role.
            AllowAddService = UserIsAdmin || UserIsKYDAdmin;

            // Paired with DisposeEvent in Dispose.
            Interceptor.RegisterEvent();
            await RefreshData();
        }

        protected async Task RefreshData()
        {
            try
            {
                // On failure the catch only shows a notification, so services and count keep their
                // previous values, which are still unset on the first load.
                var result = await ProductServiceRepo.GetProductServices(GetAllServices);
                services = result.ToList();
                count = result.Count();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Unable to load Users" });
            }
        }

        protected async Task Grid0LoadData(LoadDataArgs args)
        {
        }

        protected async Task AddButtonClick(MouseEventArgs args)
        {
            // The role is checked again at click time rather than relying on AllowAddService.
            if (await AuthHelper.IsAuthenticatedAsRole(AuthState, UserAuthHelper.AdministratorRole, UserAuthHelper.KYDAdminRole))
            {
                // OpenAsync completes when the dialog closes, so the refresh below runs after the
                // add dialog is finished.
                await DialogService.OpenAsync<AddService>("Προσθήκη Υπηρεσίας");
                await RefreshData();
                await grid0.Reload();
            }

        }

        protected async Task EditRow(ProductServiceDto args)
        {
            if (AllowEdit(args))
            {
                // The Id is passed as a string under the "Id" key for the EditService dialog.
                await DialogService.OpenAsync<EditService>("Διόρθωση Υπηρεσίας", new Dictionary<string, object>() { { "Id", args.Id.ToString() } }, new DialogOptions() { Width = "700px", Resizable = true, Draggable = true });

                await RefreshData();
                await grid0.Reload();
            }
        }

        protected async Task GridDeleteButtonClick(MouseEventArgs args, ProductServiceDto service)
        {
            try
            {
                // Confirm returns a nullable bool, so comparing with true treats a dismissed
                // dialog the same as a refusal.
                if (await DialogService.Confirm("Είστε σίγουρος για τη διαγραφή αυτής της εγγραφής?", "Επιβεβαίωση") == true)
                {
                    var result = await ProductServiceRepo.DeleteProductService(service.Id);

                    // The list is refreshed only when the repository returns a non-null result; an
                    // exception from the confirm or the delete reaches the catch instead.
                    if (result != null)
                    {
                        await RefreshData();
                        await grid0.Reload();
                    }

                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Αδυναμία διαγραφής εγγραφής" });
            }
        }

        protected async Task GridEditButtonClick(MouseEventArgs args, ProductServiceDto service)
        {
            if (await AuthHelper.IsAuthenticated(AuthState))
            {
                await DialogService.OpenAsync<EditService>("Διόρθωση Υπηρεσίας",
                    new Dictionary<string, object>() { { "Id", service.Id.ToString() } },
                    new DialogOptions() { Width = "700px", Resizable = true, Draggable = true });


                await RefreshData();
                await grid0.Reload();
            }
        }

        protected bool AllowDelete(ProductServiceDto service)
        {
            // Deleting follows exactly the same role rules as editing.
            return AllowEdit(service);
        }

        protected bool AllowEdit(ProductServiceDto service)
        {
            // An OrganizationId of 0 requires the administrator role, while any other value
            // requires the KYDAdmin role. For example, a service with OrganizationId 5 returns
            // false for a user who is an administrator but not a KYDAdmin.
            if (service.OrganizationId == 0 && AuthHelper.IsAuthenticatedAsAdmin(AuthState).Result)
            {
                return true;
            }

            if (service.OrganizationId != 0 && AuthHelper.IsAuthenticatedAsRole(AuthState,
                    UserAuthHelper.KYDAdminRole).Result)
            {
                return true;
            }

            return false;
        }

        protected async void OnChange(bool? value, string name)
        {
            // Only the "AllServices" switch is handled; other names are ignored.
            if (name == "AllServices")
            {
                // A null value counts as false.
                GetAllServices = value.GetValueOrDefault();
                await RefreshData();
                await grid0.Reload();
            }
        }

        public void Dispose()
        {
            Interceptor.DisposeEvent();
        }
    }
}
