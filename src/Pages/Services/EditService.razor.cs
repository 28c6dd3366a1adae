/*
 * Loads one product service by the route Id, lets the user edit it and sends the update through
 * the product service repository. Initialization records whether the user is an admin, then fills
 * the shared service field that the form, the price-change helpers and FormSubmit all read and
 * change. A successful update closes the dialog with the edited DTO as its result, and cancel
 * closes it with none.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Authorization;
using Radzen;
using Radzen.Blazor;
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Components.Web;
using Billing.Client.HttpRepository;
using Microsoft.AspNetCore.Components.Forms;
using System.Diagnostics.Metrics;

namespace Billing.Client.Pages.Services;

[Authorize]
[Route("/edit-service/{Id}")]
public partial class EditService : ComponentBase
{
    protected async override Task OnInitializedAsync()
    {
        // UserIsAdmin stays false unless the cascaded AuthState passes the admin check.
        if (await Helpers.AuthHelper.IsAuthenticatedAsAdmin(AuthState))
        {
            UserIsAdmin = true;
        }
        // int.Parse throws on a non-numeric route value, and then the fetch below never runs.
        var myid = int.Parse(Id);
        service = await ProductServiceRepo.GetProductService(myid);
    }

    [Parameter]
    public string Id { get; set; }

    protected bool UserIsAdmin;

    protected bool errorVisible;
    protected ProductServiceDto service;

    [CascadingParameter]
    public Task<AuthenticationState> AuthState { get; set; }

    [Inject]
    protected IJSRuntime JSRuntime { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    [Inject]
    protected DialogService DialogService { get; set; }

    [Inject]
    protected TooltipService TooltipService { get; set; }

    [Inject]
    protected ContextMenuService ContextMenuService { get; set; }

    [Inject]
    protected NotificationService NotificationService { get; set; }

    [Inject]
    public IProductServiceHttpRepository ProductServiceRepo { get; set; }

    protected async Task FormSubmit()
    {
        try
        {
            var response = await ProductServiceRepo.UpdateProductService(service);
            // On a non-success status, the response body text becomes the notification detail and
            // the dialog stays open.
            if (response.IsSuccessStatusCode)
            {
                DialogService.Close(service);
            }
            else
            {
                var content = await response.Content.ReadAsStringAsync();
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = content
                });
            }
        }
        catch (Exception)
        {
            // An exception from the request or the body read raises no notification and only sets
            // errorVisible.
            errorVisible = true;
        }
    }

    protected async void OnChange(bool? value, string name)
    {
        if (name == "AllowPriceChange")
        {
            // The value argument is not read, so each event with this name inverts the flag, for
            // example true to false.
            service.AllowPriceChange = !service.AllowPriceChange;
        }
    }

    private bool GetAllowPriceChange(ProductServiceDto service)
    {
        // Both helpers return the inverse of AllowPriceChange.
        return !service.AllowPriceChange;
    }

    private bool IsPriceChangeReadonly(ProductServiceDto service)
    {
        return !service.AllowPriceChange;
    }

    protected async Task CancelButtonClick(MouseEventArgs args)
    {
        // Closing with no result lets the caller tell a cancel from a saved edit.
        DialogService.Close();
    }
}
