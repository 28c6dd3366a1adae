/*
 * Backs an administrators-only page that lists users in a Radzen data grid, with rows from the
 * user repository filtered by user name and organization. Grid0LoadData turns the grid's filters
 * into a key of the form name/orgId and calls RefreshData only when that key changes, then reloads
 * the grid so it draws the new list. The add, edit and delete handlers clear the key before
 * reloading, so the same filters are fetched again. Organization data is loaded from the store in
 * OnInitializedAsync before the organization combo is built, and the interceptor event registered
 * there is released in Dispose.
 */
using Billing.Client.Helpers;
using Billing.Client.HttpRepository;
using Billing.Client.Services;
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using static System.Net.Mime.MediaTypeNames;


namespace Billing.Client.Pages.Users
{
    [Route("/users")]
    [Authorize(Roles = "Administrator,kyd_admin")]
    public partial class Users : IDisposable
    {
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

        [CascadingParameter]
        public Task<AuthenticationState> AuthState { get; set; }





        [Inject]
        public HttpInterceptorService Interceptor { get; set; }

        [Inject]
        public IUserHttpRepository UserRepo { get; set; }

        [Inject] private IVelverenUniverseStore VelverenUniverseStore { get; set; }


        /// <summary>
        /// Rows the grid shows. Each successful RefreshData replaces them, and a failed fetch
        /// leaves the previous rows in place.
        /// </summary>
        protected IEnumerable<UserDto> users;

        protected RadzenDataGrid<UserDto> grid0;
        /// <summary>
        /// Number of rows in the last successful fetch, set together with users.
        /// </summary>
        protected int count;


        private string filter_last_username = "";
        /// <summary>
        /// Key of the last filter combination fetched, as built in Grid0LoadData. Every built key
        /// contains a slash, so an empty value never matches one and forces the next load to fetch.
        /// </summary>
        private string lastFilter = "";

        /// <summary>
        /// Set once during initialization and stays false for anyone the auth helper does not
        /// report as admin.
        /// </summary>
        protected bool UserIsAdmin = false;

        // organizations filter
        protected string currentOrgId = null;
        private int filter_last_org_id = 0;
        /// <summary>
        /// Options for the organization combo, built once during initialization.
        /// </summary>
        protected IEnumerable<object> comboOrganizations;


        protected override async Task OnInitializedAsync()
        {

            if (await AuthHelper.IsAuthenticatedAsAdmin(AuthState))
            {
                UserIsAdmin = true;
            }

            // Organization data has to be loaded before the combo is built, because
            // GetOrganizationComboText reads VelverenUniverseStore.Organization.
            await VelverenUniverseStore.GetOrganizationData();

            // Organization Dropdown
            comboOrganizations = GetOrganizationComboText();

            // Paired with DisposeEvent in Dispose.
            Interceptor.RegisterEvent();

            // A grid first drawn while the organizations were loading may never ask for its rows.
            if (grid0 != null)
                await grid0.Reload();
        }


        /// <summary>
        /// Fetches users for the given name and organization and replaces users and count. On
        /// failure both keep their old values and an error notification is shown.
        /// </summary>
        protected async Task RefreshData(string username = null, int? orgId = null)
        {
            try
            {
                // need to filer the query record 
                var data = await UserRepo.GetUsers(username, orgId);

                users = data.ToList();
                count = data.Count();

            }
            catch (Exception ex)
            {
                // A failed load is fetched again on the next reload, even with the same filters.
                lastFilter = "";
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = $"Αδυναμία εμφάνισης Χρηστών" });
            }
        }


        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            try
            {
                // need to create a filter to monitor changes regarding the exact item 
                // the change means that a data refresh is needed.
                string currentFilter = null;
                int? currentOrgIdFilter = null;
                if (args.Filters != null)
                {
                    foreach (var filter in args.Filters)
                    {
                        // Filters without a value are skipped, so a cleared column adds nothing to
                        // the key.
                        if (filter == null || filter.FilterValue == null)
                        {
                            continue;
                        }

                        if (filter.Property == "UserName")
                        {
                            currentFilter = filter.FilterValue.ToString();

                            // filter is shorter than 3 return all data
                            if (currentFilter is not null && currentFilter.Length < 3)
                            {
                                // A short name counts the same as no name filter. With no filters
                                // the key is "/", and typing "ab" also gives "/", so nothing is
                                // fetched until a third letter gives "abc/".
                                currentFilter = "";
                            }
                        }

                        // The organization column filter only acts as a trigger: its own value is
                        // not read. The id comes from currentOrgId, which the combo sets, and a
                        // value that does not parse as an integer leaves the organization
                        // unfiltered.
                        if (filter.Property == "OrganizationId")
                        {
                            if (currentOrgId is not null)
                            {
                                if (int.TryParse(currentOrgId, out var orgIdFilter))
                                {
                                    currentOrgIdFilter = orgIdFilter;
                                }
                            }
                        }


                    }
                }

                // Example: name "abc" and organization 5 give "abc/5".
                var newFilter = (currentFilter ?? "") + "/" + (currentOrgIdFilter == null ? "" : currentOrgIdFilter.ToString());

                var skipFilter = true;
                if (lastFilter != newFilter)
                {
                    skipFilter = false;
                    lastFilter = newFilter;
                }

                Console.WriteLine($"Filtering: {newFilter}   SkipFilter:{skipFilter}");


                // The reload below calls this method again. On that pass the key matches, so the
                // fetch is skipped and the cycle ends. When the key is unchanged, the grid keeps
                // the rows from the last fetch.
                if (skipFilter == false)
                {
                    // refresh data in case of filter
                    await RefreshData(currentFilter, currentOrgIdFilter);

                    // re-render the grid; a failed load has cleared the key and is not fetched again here
                    if (lastFilter == newFilter)
                        await grid0.Reload();
                }

            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Σφάλμα", Detail = $"Σφάλμα φορτώνοντας τις Αιτήσεις" });
            }
        }



        protected async Task AddButtonClick(MouseEventArgs args)
        {
            if (await AuthHelper.IsAuthenticated(AuthState))
            {
                // Id "0" opens the editor for a new user, and the call waits until the dialog
                // closes.
                await DialogService.OpenAsync<EditUser>("Νέος Χρήστης",
                    new Dictionary<string, object> { { "Id", "0" } },
                    new DialogOptions() { Width = "700px", Resizable = true, Draggable = true });


                // A new account is not in the loaded list, so the data is fetched again before the
                // grid is reloaded, whatever the dialog returned; the cleared key makes the reload
                // fetch it once more under the active filters.
                await RefreshData();
                lastFilter = "";
                await grid0.Reload();
            }

        }


        /// <summary>
        /// Only signed-in users get the dialog. After it closes, the cleared key makes the reload
        /// fetch the list again under the current filters.
        /// </summary>
        protected async Task EditRow(UserDto user)
        {
            if (await AuthHelper.IsAuthenticated(AuthState))
            {
                await DialogService.OpenAsync<EditUser>("Διόρθωση Χρήστη",
                    new Dictionary<string, object> { { "Id", user.Id.ToString() } },
                    new DialogOptions() { Width = "700px", Resizable = true, Draggable = true });

                lastFilter = "";
                await grid0.Reload();
            }
        }


        /// <summary>
        /// Uses the same dialog and reload as EditRow but without the sign-in check. A failure
        /// while opening or reloading shows an error notification.
        /// </summary>
        protected async Task GridEditButtonClick(MouseEventArgs args, UserDto user)
        {
            try
            {
                await DialogService.OpenAsync<EditUser>("Διόρθωση Χρήστη",
                    new Dictionary<string, object> { { "Id", user.Id.ToString() } },
                    new DialogOptions() { Width = "700px", Resizable = true, Draggable = true });

                lastFilter = "";
                await grid0.Reload();
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = $"Αδυναμία διόρθωσης Χρήστη" });
            }
        }


        /// <summary>
        /// Deletes only after confirmation. The list is fetched again only when the repository
        /// returns a non-null result; otherwise the grid stays as it was.
        /// </summary>
        protected async Task GridDeleteButtonClick(MouseEventArgs args, UserDto user)
        {
            try
            {
                var confirmed = await DialogService.Confirm("Είσαι σίγουρος ότι θέλεις να σβήσεις αυτή την εγγραφή ;", "Confirm");
                // Both a null and a false answer leave the record in place.
                if (confirmed == true)
                {
                    var data = await UserRepo.DeleteUser(user.Id);

                    if (data != null)
                    {
                        lastFilter = "";
                        await grid0.Reload();
                    }
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = $"Αδυναμία διαγραφής Χρήστη" });
            }
        }



        /// <summary>
        /// Organizations are keyed by their id as text, so id 5 is looked up under "5" and shown as
        /// "5 - " followed by its description. A null or unknown id gives an empty string.
        /// </summary>
        protected string GetOrganizationName(int? orgId)
        {
            if (orgId.HasValue)
            {
                if (VelverenUniverseStore.Organization.TryGetValue(orgId.Value.ToString(), out var value))
                {
                    return $"{value.id} - {value.description}";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The all row in the combo has an empty value. This turns it into null, so Grid0LoadData
        /// drops the organization filter.
        /// </summary>
        private void OnSelectedOrganizationChange(object value)
        {
            if (string.IsNullOrEmpty(currentOrgId))
            {
                currentOrgId = null;
            }
        }

        private IEnumerable<object> GetOrganizationComboText()
        {
            // combobox impementation with "all" row
            var options = VelverenUniverseStore.Organization.Values.Select(t => new { Text = t.id + " - " + t.description, Value = t.id });
            // The all row's empty value sorts ahead of every id. Ids are ordered as text, so "10"
            // comes before "2".
            options = options.Append(new { Text = "(Ολα)", Value = "" });
            return options.OrderBy(t => t.Value);
        }

        /// <summary>
        /// Requests an export file of the given type, filtered by filter_last_username and
        /// filter_last_org_id. The returned stream goes to the JavaScript download helper under the
        /// name "export". Errors are caught here and shown as a notification, so none leave this
        /// async void method.
        /// </summary>
        public async void Export(string type)
        {
            try
            {
            // may have to pass the filter value as well
            var fileStream = await UserRepo.GetUsersExport(type, filter_last_username, filter_last_org_id);


            // call javascript code to download

            if (type == "csv")
            {
                await DownloadFile.ExportToFileAsync(JSRuntime, fileStream, type, "export");
            }
            else
            {
                await DownloadFile.ExportToFileAsync(JSRuntime, fileStream, type, "export");
            }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = $"Αδυναμία export Χρηστών" });
            }
        }


        void OnFilter(DataGridColumnFilterEventArgs<UserDto> filter)
        {
            // this function  implementation is needed to read the correct values of the columns
        }

        /// <summary>
        /// Releases the interceptor event registered in OnInitializedAsync.
        /// </summary>
        public void Dispose()
        {
            Interceptor.DisposeEvent();
        }



    }
}
