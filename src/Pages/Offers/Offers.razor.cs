/*
 * A Blazor page component that builds its markup by hand in BuildRenderTree and lists offers in a
 * Radzen grid that pages on the server, with text filters on three columns, a switch for
 * administrators that shows all offers, Excel or CSV export, and edit and delete buttons on each
 * row. OnInitializedAsync sets the two role flags, registers the interceptor event and loads the
 * organization data that the organization column reads. The grid's LoadData callback runs
 * Grid0LoadData, which turns the column filters into three strings, builds a key from them and the
 * paging values, and calls RefreshData only when that key differs from lastFilter. RefreshData
 * fills the grid fields and saves the filters that Export reuses. Deleting an offer or flipping
 * the switch reloads the grid, and Dispose removes the interceptor event registered at start.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Billing.Client.Helpers;
using Billing.Client.HttpRepository;
using Billing.Client.Services;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace Billing.Client.Pages.Offers;

/// <summary>
/// Only users in the Viewer role reach the page at /offers; each action below adds its own role
/// check.
/// </summary>
[Authorize(Roles = "Viewer")]
[Route("/offers")]
public class Offers : ComponentBase, IDisposable
{

    /// <summary>
    /// Set by the switch. It is passed to the repository on every load and is part of the load key,
    /// so toggling it forces a new fetch. Export does not pass it.
    /// </summary>
    protected bool GetAllOffers = false;
    protected bool isOfferReadable;

    /// <summary>
    /// Cascaded authentication state; every AuthHelper role check in this class reads it.
    /// </summary>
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
    [Inject] public IOfferHttpRepository OfferRepo { get; set; } = default!;
    /// <summary>
    /// Holds the Organization dictionary, keyed by the id as a string, which GetOrganizationData
    /// fills during initialization.
    /// </summary>
    [Inject] private IVelverenUniverseStore VelverenUniverseStore { get; set; }

    /// <summary>
    /// Rows of the current page, bound to the grid's Data. A null result replaces them with an
    /// empty list, but a load that throws leaves the previous rows in place.
    /// </summary>
    protected System.Collections.Generic.IEnumerable<OfferDto> offers;

    /// <summary>
    /// Set by the component reference capture at the end of BuildRenderTree. It stays null until
    /// the grid has rendered once, and the Reload calls depend on it.
    /// </summary>
    protected RadzenDataGrid<OfferDto> grid0;
    /// <summary>
    /// Total number of matching rows reported by the server. It is given to the grid as Count so
    /// the pager can offer pages beyond the one loaded.
    /// </summary>
    protected int count;

    /// <summary>
    /// The last successful filters. Export reads them back, so an export follows the list as last
    /// loaded.
    /// </summary>
    private string filter_last_tax_number = "";

    private string filter_last_name = "";

    private string filter_last_username = "";

    /// <summary>
    /// Both flags are set once during initialization and are not refreshed if roles change later.
    /// Either flag makes every offer editable, and UserIsAdmin also shows the organization column.
    /// </summary>
    protected bool UserIsAdmin = false;
    protected bool UserIsPELMELORAdmin = false;

    protected override async Task OnInitializedAsync()
    {
        if (await AuthHelper.IsAuthenticatedAsRole(AuthState, UserAuthHelper.AdministratorRole))
        {
            UserIsAdmin = true;
        }
        if (await AuthHelper.IsAuthenticatedAsRole(AuthState, UserAuthHelper.PELMELORAdminRole))
        {
            UserIsPELMELORAdmin = true;
        }

        // Paired with DisposeEvent in Dispose, so the registration lasts exactly as long as the
        // page.
        Interceptor.RegisterEvent();
        // Until this finishes, GetOrganizationName finds no entry and returns an empty string for
        // every organization cell.
        await VelverenUniverseStore.GetOrganizationData();
    }

    //Refresh data
    protected async Task RefreshData(bool getAllOffers = false, string tax_number = "", string name = "", string username = "" , int? skip = 0, int? top = 25)
    {
        // Converts the grid's skip/top paging into a page number, fetches that page, and records
        // the filters only if the fetch succeeds.
        try
        {
            // Gives a 1-based page number. For example, skip 100 and top 50 give 100/50+1 = 3. A
            // null skip counts as 0 and a null top as 25. A top of 0 throws DivideByZeroException,
            // which the catch below turns into the error notification.
            int page = (skip ?? 0) / (top ?? 25) + 1;
            // The repository receives a page number and a page size, not a row offset.
            var result = await OfferRepo.GetOffers(getAllOffers, tax_number, name, username, page, top);

            // A null result or null Results gives an empty list and a count of 0, so the grid
            // shows no rows instead of throwing.
            offers = result?.Results
                     ?? new System.Collections.Generic.List<OfferDto>();
            count = result?.Count ?? 0;

            // Values are stored exactly as given, so a null filter from Grid0LoadData is saved as
            // null rather than the "" defaults.
            filter_last_tax_number = tax_number;
            filter_last_name = name;
            filter_last_username = username;
        }
        catch (System.Exception ex)
        {
            // A failed load is fetched again on the next reload, even with the same filters.
            lastFilter = "/";
            // Shows an error notification and leaves offers, count and the saved filters as they
            // were.
            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Αδυναμία εμφάνισης προσφορών" });
        }
    }

    //Filter
    void OnFilter(DataGridColumnFilterEventArgs<OfferDto> filter)
    {
    }

    /// <summary>
    /// Key of the last load request. "/" can never equal a key built in Grid0LoadData, because
    /// those always contain " / " and "#", so setting it back to "/" forces the next load to fetch.
    /// </summary>
    private string lastFilter = "/";

    //Search
    protected async Task Grid0LoadData(LoadDataArgs args)
    {
        // Called by the grid for every page change, filter change and Reload. It turns the current
        // filters into three search strings and fetches only when the request differs from the
        // last one.
        try
        {
            // Null means the column has no filter. A value shorter than 3 characters becomes "".
            // Both end up as empty text in the key, so typing "ab" into an empty filter gives the
            // same key as before and triggers no fetch.
            string tax_number = null;
            string name = null;
            string username = null;

            if (args.Filters != null)
            {
                foreach (var filter in args.Filters)
                {
                    // Filters with a null value are ignored, and so is any property other than the
                    // three matched below. Those are the only columns marked Filterable.
                    if (filter != null && filter.FilterValue != null)
                    {
                        if (filter.Property == "Tax_number")
                        {
                            tax_number = filter.FilterValue.ToString();
                            if(tax_number != null && tax_number.Length < 3)
                            {
                                tax_number = "";
                            }
                        }
                        else if (filter.Property == "Name")
                        {
                                name = filter.FilterValue.ToString();
                            if (name != null && name.Length < 3)
                            {
                                name = "";
                            }
                        }
                        else if (filter.Property == "UserName")
                        {
                            username = filter.FilterValue.ToString();
                            if (username != null && username.Length < 3)
                            {
                                username = "";
                            }
                        }
                    }
                }
            }

            // With GetAllOffers false, a tax number of "12345", no other filters, Skip 50 and Top
            // 50, the key is "False / 12345///#50;50".
            string currentFilter = $"{GetAllOffers} / {tax_number ?? ""}/{name ?? ""}/{username ?? ""}/#{args.Skip};{args.Top}";
            // A reload with unchanged filters and paging produces the same key and does not call
            // the server again.
            var skip = true;
            if (lastFilter != currentFilter)
            {
                skip = false;
                // The key is stored before the fetch. If the fetch fails, RefreshData sets it back
                // to "/" so the same request is tried again.
                lastFilter = currentFilter;
            }

            Console.WriteLine(
                $"Filtering: {currentFilter}  Page:{args.Skip / args.Top}, Size:{args.Top} SkipFilter:{skip}");

            if (!skip)
            {
                // RefreshData catches its own errors, so the catch below only covers failures in
                // reading the filters and building the key.
                await RefreshData(GetAllOffers, tax_number, name, username, args.Skip, args.Top);
            }
        }
        catch (System.Exception ex)
        {

            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Σφάλμα", Detail = "Σφάλμα φορτώνοντας τις Προσφορές" });
        }
    }

    protected async Task EditRow(OfferDto args)
    {
        // The role check has to pass or the click does nothing. It does not show a message.
        if (await AuthHelper.IsAuthenticatedAsRole(AuthState, UserAuthHelper.AdministratorRole, UserAuthHelper.PELMELOREmployeeRole))
        {
            NavigationManager.NavigateTo("/offer-edit/" + args.Id.ToString(), false);
        }
    }

    /// <summary>
    /// True means the edit and delete buttons are shown. That holds for administrators, PELMELOR
    /// administrators, and the user who owns the offer.
    /// </summary>
    protected bool isOfferEditable(OfferDto offer)
    {
        if (UserIsAdmin || UserIsPELMELORAdmin || offer.UserId == AuthenticationService.AuthUser.Id)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks up the organization by its id converted to a string. For example, orgId 7 looks up "7"
    /// and returns the stored id, " - " and the description. A null id or an id not in the store
    /// returns an empty string.
    /// </summary>
    protected string GetOrganizationName(int? orgId)
    {
        if (orgId != null)
        {
            if (VelverenUniverseStore.Organization.TryGetValue(orgId.Value.ToString(), out OrganizationDto organization))
            {
                return organization.id  + " - " + organization.description;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// This is async void, so callers cannot await it. Every error is caught here and shown as a
    /// notification. The filters sent are the last successful ones saved by RefreshData.
    /// </summary>
    public async void Export(string type)
    {
        try
        {
        System.IO.Stream stream = await OfferRepo.GetOffersExport(type, filter_last_tax_number, filter_last_name, filter_last_username);
        // Both branches make the same call, passing the type through. The buttons send "excel" or
        // "csv".
        if (type == "csv") 
        {
           await DownloadFile.ExportToFileAsync(JSRuntime, stream, type, "export");
        }
        else { 
            await DownloadFile.ExportToFileAsync(JSRuntime, stream, type, "export");                   
        }
        }
        catch (System.Exception ex)
        {
            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Αδυναμία export προσφορών" });
        }
    }

    /// <summary>
    /// Returns Name when it has text, otherwise Last_name. An offer with an empty Name therefore
    /// shows its last name in the Name column.
    /// </summary>
    public string GetName(OfferDto context)
    {
        if(!string.IsNullOrEmpty(context.Name))
        {
            return context.Name;
        }

        return context.Last_name;
    }

    //Edit
    protected async Task GridEditButtonClick(MouseEventArgs args, OfferDto offer)
    {
        // Same role check and navigation as EditRow, called from the row's edit button. A visible
        // button still does nothing unless this check passes.
        if (await AuthHelper.IsAuthenticatedAsRole(AuthState, UserAuthHelper.AdministratorRole, UserAuthHelper.PELMELOREmployeeRole))
        {
            NavigationManager.NavigateTo("/offer-edit/" + offer.Id.ToString(), false);
        }
    }
    //Delete
    protected async Task GridDeleteButtonClick(MouseEventArgs args, OfferDto offer)
    {
        try
        {
            // The role check comes first. Then the signed-in user is checked, and if there is none
            // an alert is shown and the page moves to /login without deleting.
            if (!await AuthHelper.IsAuthenticatedAsRole(AuthState, UserAuthHelper.AdministratorRole, UserAuthHelper.PELMELOREmployeeRole)) 
                return;

            if (!AuthHelper.IsUserLoggedIn(AuthenticationService))
            {
                await DialogService.Alert("Πρέπει να ξανακάνετε σύνδεση", "Λάθος", options: new AlertOptions
                    { OkButtonText = "OK" });
                NavigationManager.NavigateTo("/login", false);
                return;
            }

            var userId = AuthenticationService.AuthUser.Id;
            // Confirm returns a nullable bool. A dialog that is dismissed gives null, which
            // becomes false, so nothing is deleted.
            var ask = await DialogService.Confirm("Είστε σίγουρος ότι θέλετε να σβήσετε αυτη την εγγραφή ;", "Προσοχή",
                           new ConfirmOptions() { CancelButtonText = "Ακυρο", OkButtonText = "Ενταξει" }) ?? false;

            if (ask == true)
            {
                var result = await OfferRepo.DeleteOffer(offer.Id);
                // A null result from DeleteOffer leaves the grid as it is, with no reload.
                if (result != null)
                {
                    // The load key is unchanged by a delete, so it is cleared to make the reload fetch.
                    lastFilter = "/";
                    // Reload calls Grid0LoadData again with the grid's current filters and paging.
                    await grid0.Reload();
                }
            }
        }
         catch (System.Exception ex)
        {
            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Λάθος", Detail = "Αδυναμία διαγραφής εγγραφής" });
        }
    }

    /// <summary>
    /// This is async void and handles only the "AllOffers" name. A null value becomes false. The
    /// reload builds a new key because GetAllOffers changed, so it always fetches.
    /// </summary>
    protected async void OnChange(bool? value, string name)
    {
        if (name == "AllOffers")
        {
            GetAllOffers = value ?? default;
            await grid0.Reload();
        }
    }
    /// <summary>
    /// Removes the interceptor event registered in OnInitializedAsync.
    /// </summary>
    public void Dispose()
    {
        Interceptor.DisposeEvent();
    }

    /// <summary>
    /// Writes the page's markup in code. Each sequence number is a fixed literal that Blazor uses
    /// to diff renders, so each must stay constant and unique for its position and rise in source
    /// order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Προσφορές")));
        builder.CloseComponent();

        // Header
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row");
        builder.AddAttribute(5, "style", "margin-bottom: 1rem");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-12 col-md-6");
        builder.OpenComponent<RadzenText>(8);
        builder.AddAttribute(9, "Text", "Προσφορές");
        builder.AddAttribute(10, "TextStyle", TextStyle.H3);
        builder.AddAttribute(11, "TagName", TagName.H1);
        builder.AddAttribute(12, "style", "margin: 0");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "row");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "col-md-12");

        // Export buttons
        builder.OpenComponent<RadzenButton>(17);
        builder.AddAttribute(18, "Text", "Export XLS");
        builder.AddAttribute(19, "Icon", "grid_on");
        builder.AddAttribute(20, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => Export("excel")));
        builder.AddAttribute(21, "class", "mb-4 me-2");
        builder.CloseComponent();

        builder.OpenComponent<RadzenButton>(22);
        builder.AddAttribute(23, "Text", "Export CSV");
        builder.AddAttribute(24, "Icon", "wrap_text");
        builder.AddAttribute(25, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => Export("csv")));
        builder.AddAttribute(26, "class", "mb-4");
        builder.CloseComponent();

        // All offers switch
        builder.OpenComponent<AuthorizeView>(27);
        builder.AddAttribute(28, "Roles", "Administrator");
        builder.AddAttribute(29, "Authorized", (RenderFragment<AuthenticationState>)(authState => switchRow =>
        {
            switchRow.OpenElement(30, "div");
            switchRow.AddAttribute(31, "style", "margin-bottom: 1rem");
            switchRow.AddAttribute(32, "class", "row");
            switchRow.OpenElement(33, "div");
            switchRow.AddAttribute(34, "class", "col-md-3");
            switchRow.OpenComponent<RadzenLabel>(35);
            switchRow.AddAttribute(36, "Text", "Όλες οι Προσφορές");
            switchRow.AddAttribute(37, "Component", "desc");
            switchRow.AddAttribute(38, "style", "width: 100%");
            switchRow.CloseComponent();
            switchRow.CloseElement();
            switchRow.OpenElement(39, "div");
            switchRow.AddAttribute(40, "class", "col-md-5");
            switchRow.OpenComponent<RadzenSwitch>(41);
            // Change reloads the grid, while Value, ValueChanged and ValueExpression give the
            // switch two-way binding to GetAllOffers.
            switchRow.AddAttribute(42, "Change", EventCallback.Factory.Create<bool>(this, value => OnChange(value, "AllOffers")));
            switchRow.AddAttribute(43, "Value", GetAllOffers);
            switchRow.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => GetAllOffers = value));
            switchRow.AddAttribute(45, "ValueExpression", (Expression<Func<bool>>)(() => GetAllOffers));
            switchRow.CloseComponent();
            switchRow.CloseElement();
            switchRow.CloseElement();
        }));
        builder.CloseComponent();

        // Offers grid
        builder.OpenComponent<RadzenDataGrid<OfferDto>>(46);
        builder.AddAttribute(47, "ColumnWidth", "140px");
        builder.AddAttribute(48, "AllowFiltering", true);
        builder.AddAttribute(49, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
        builder.AddAttribute(50, "FilterMode", FilterMode.Advanced);
        builder.AddAttribute(51, "Filter", EventCallback.Factory.Create<DataGridColumnFilterEventArgs<OfferDto>>(this, OnFilter));
        builder.AddAttribute(52, "Density", Density.Compact);
        builder.AddAttribute(53, "AllowPaging", true);
        builder.AddAttribute(54, "PageSize", 50);
        builder.AddAttribute(55, "PagerHorizontalAlign", HorizontalAlign.Left);
        builder.AddAttribute(56, "ShowPagingSummary", true);
        builder.AddAttribute(57, "AllowSorting", false);
        builder.AddAttribute(58, "AllowVirtualization", false);
        builder.AddAttribute(59, "Data", offers);
        builder.AddAttribute(60, "Count", count);
        builder.AddAttribute(61, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, Grid0LoadData));
        builder.AddAttribute(62, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<RadzenDataGridColumn<OfferDto>>(63);
            // "Tax_number", "Name" and "UserName" must match the property names compared in
            // Grid0LoadData, or their filters stop reaching the server.
            columns.AddAttribute(64, "Property", "Tax_number");
            columns.AddAttribute(65, "Title", "Α.Φ.Μ.");
            columns.AddAttribute(66, "Width", "150");
            columns.AddAttribute(67, "Filterable", true);
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<OfferDto>>(68);
            columns.AddAttribute(69, "Property", "Name");
            columns.AddAttribute(70, "Title", "Επωνυμία");
            columns.AddAttribute(71, "Width", "100");
            columns.AddAttribute(72, "Filterable", true);
            // The cell shows GetName, but the filter on this column is sent as a Name search.
            columns.AddAttribute(73, "Template", (RenderFragment<OfferDto>)(data => cell => cell.AddContent(74, GetName(data))));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<OfferDto>>(75);
            columns.AddAttribute(76, "Property", "First_name");
            columns.AddAttribute(77, "Title", "Όνομα");
            columns.AddAttribute(78, "Width", "100");
            columns.AddAttribute(79, "Filterable", false);
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<OfferDto>>(80);
            columns.AddAttribute(81, "Property", "Father_name");
            columns.AddAttribute(82, "Title", "Πατρώνυμο");
            columns.AddAttribute(83, "Width", "100");
            columns.AddAttribute(84, "Filterable", false);
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<OfferDto>>(85);
            columns.AddAttribute(86, "Property", "DateCalculated");
            columns.AddAttribute(87, "Title", "Ημερομηνία");
            columns.AddAttribute(88, "FormatString", "{0:d}");
            columns.AddAttribute(89, "Width", "100");
            columns.AddAttribute(90, "Filterable", false);
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<OfferDto>>(91);
            columns.AddAttribute(92, "Property", "UserName");
            columns.AddAttribute(93, "Title", "Χρηστης");
            columns.AddAttribute(94, "Width", "100");
            columns.AddAttribute(95, "Filterable", true);
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<OfferDto>>(96);
            columns.AddAttribute(97, "Property", "Organization");
            columns.AddAttribute(98, "Title", "Φορέας δικαιούχου");
            columns.AddAttribute(99, "Width", "80");
            columns.AddAttribute(100, "Filterable", false);
            // Shown only when UserIsAdmin was set during initialization.
            columns.AddAttribute(101, "Visible", UserIsAdmin);
            columns.AddAttribute(102, "Template", (RenderFragment<OfferDto>)(offer => cell => cell.AddContent(103, GetOrganizationName(offer.OrganizationId))));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<OfferDto>>(104);
            columns.AddAttribute(105, "Filterable", false);
            columns.AddAttribute(106, "Sortable", false);
            columns.AddAttribute(107, "Width", "100px");
            columns.AddAttribute(108, "TextAlign", TextAlign.Center);
            columns.AddAttribute(109, "Template", (RenderFragment<OfferDto>)(offer => cell =>
            {
                // The Viewer role wraps both buttons, and each button is shown only when
                // isOfferEditable returns true for that offer.
                cell.OpenComponent<AuthorizeView>(110);
                cell.AddAttribute(111, "Roles", "Viewer");
                cell.AddAttribute(112, "Authorized", (RenderFragment<AuthenticationState>)(context => actions =>
                {
                    actions.OpenComponent<RadzenButton>(113);
                    actions.AddAttribute(114, "ButtonStyle", ButtonStyle.Success);
                    actions.AddAttribute(115, "Icon", "edit");
                    actions.AddAttribute(116, "Size", ButtonSize.Medium);
                    actions.AddAttribute(117, "Shade", Shade.Default);
                    actions.AddAttribute(118, "Variant", Variant.Flat);
                    actions.AddAttribute(119, "Visible", isOfferEditable(offer));
                    actions.AddAttribute(120, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridEditButtonClick(args, offer)));
                    // Keeps the click from bubbling past the button to the grid's row elements.
                    actions.AddEventStopPropagationAttribute(121, "onclick", true);
                    actions.CloseComponent();

                    actions.OpenComponent<RadzenButton>(122);
                    actions.AddAttribute(123, "ButtonStyle", ButtonStyle.Success);
                    actions.AddAttribute(124, "Icon", "delete");
                    actions.AddAttribute(125, "Size", ButtonSize.Medium);
                    actions.AddAttribute(126, "Shade", Shade.Default);
                    actions.AddAttribute(127, "Variant", Variant.Flat);
                    actions.AddAttribute(128, "Visible", isOfferEditable(offer));
                    actions.AddAttribute(129, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, offer)));
                    actions.AddEventStopPropagationAttribute(130, "onclick", true);
                    actions.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        // Stores the grid instance in grid0 so that the delete and switch handlers can call
        // Reload.
        builder.AddComponentReferenceCapture(131, value => grid0 = (RadzenDataGrid<OfferDto>)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
