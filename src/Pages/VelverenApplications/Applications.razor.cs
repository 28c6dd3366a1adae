/*
 * Shows a server-paged grid of application overviews for users in the Viewer role, reached by two
 * routes: the requested URI picks either the leasing-contract or the applications mode, which sets
 * the title and where a row click navigates. On init, organization data is loaded and the HTTP
 * interceptor event is registered; Dispose releases it. The grid's load callback turns column
 * filters into query values and builds a key from them and the paging window. It calls RefreshData
 * only when that key changes, and RefreshData saves the filters on success. Export reuses the last
 * saved filters, so the file follows the last set that loaded.
 */
using Append.Blazor.Printing;
using Blazored.LocalStorage;
using Billing.Client.HttpRepository;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Text.Json;
using System.Data;
using Billing.Shared.DataTranferObjects;
using Billing.Client.Services;
using System.Security.Authentication;
using System.Security.Claims;

namespace Billing.Client.Pages.VelverenApplications
{
    [Authorize(Roles = "Viewer")]
    [Route("/applications")]
    [Route("/misthotiria")]
    public partial class Applications : IDisposable
    {
        /// <summary>
        /// Set in OnInitializedAsync to the Greek title of the active mode; empty until then.
        /// </summary>
        protected string pageTitle = "";


        /// <summary>
        /// Holds only the current page of rows, while count holds the total the server reports,
        /// which the grid needs for paging.
        /// </summary>
        protected IEnumerable<ApplicationOverviewDto> applications;
        protected int count;
        protected RadzenDataGrid<ApplicationOverviewDto> grid0;

        /// <summary>
        /// True when the URI contains "/misthotiria"; it picks the row-click target in
        /// GridAppButtonClick.
        /// </summary>
        protected bool isMisthotiria;

        /// <summary>
        /// Indexed by the integer value of each ApplicationStatus in GetAppStatusComboText, so its
        /// order must match the enum's values; any enum value past the last entry would throw.
        /// </summary>
        List<string> appStatusNames = new() { "", "Πρόχειρη", "Οριστική", "Άκυρη", "Διοικητική Πράξη" };
        /// <summary>
        /// The filter_last_* fields hold the filters of the last successful RefreshData and are the
        /// filters Export sends.
        /// </summary>
        string filter_last_tax_number = "";
        string filter_last_name = "";
        string filter_last_last_name = "";
        string filter_last_first_name = "";
        string filter_last_application_status = "";
        string filter_last_organizationId = "";
        string filter_last_book_number = "";

        /// <summary>
        /// Key of the last requested load. A built key always contains "#", so this start value
        /// never matches one, and the first load always fetches.
        /// </summary>
        string lastFilter = "/";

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
        public HttpInterceptorService Interceptor { get; set; }

        [Inject]
        public IVelverenHttpRepository VelverenRepo { get; set; }

        [Inject]
        private IVelverenUniverseStore velverenUniverseStore { get; set; }

        /// <summary>
        /// Bound to the status filter; Grid0LoadData reads this instead of the filter's own value
        /// when it builds the status parameter.
        /// </summary>
        ApplicationStatus? currentAppStatus;
        void OnSelectedAppStatusChange(object value)
        {
            // Turns the empty choice into null, so choosing it clears the status filter.
            if (currentAppStatus == ApplicationStatus.empty)
            {
                currentAppStatus = null;
            }
        }

        IEnumerable<dynamic> GetAppStatusComboText()
        {
            // Builds the combo items: each enum value gets its Greek label, and the empty value
            // gets a null Value, so choosing it means "no filter".
            return Enum.GetValues(typeof(ApplicationStatus)).Cast<ApplicationStatus?>().Select(t => new
            {
                Text = appStatusNames[(int)t.Value] ?? "",
                Value = (t == ApplicationStatus.empty) ? null : t
            });
        }

        void OnFilter(DataGridColumnFilterEventArgs<ApplicationOverviewDto> filter)
        {
        }
        /// <summary>
        /// Interceptor.RegisterEvent here pairs with DisposeEvent in Dispose.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Interceptor.RegisterEvent();
            await velverenUniverseStore.GetOrganizationData();

            // A plain substring test, so any URI containing "/misthotiria" selects that mode.
            if (NavigationManager.Uri.Contains("/misthotiria"))
            {
                isMisthotiria = true;
                pageTitle = "Μισθωτήρια";
            }
            else
            {
                isMisthotiria = false;
                pageTitle = "Αιτήσεις";
            }
        }


        /// <summary>
        /// All parameters may be null; they go to the repository as given, with a one-based page
        /// number.
        /// </summary>
        protected async Task RefreshData(
            string? application_status = null,
            string? name = null,
            string? last_name = null,
            string? first_name = null,
            string? organizationId = null,
            string? tax_number = null,
            string? book_number = null,
            int? skip = 0, int? top = 25)
        {
            try
            {
                // Converts the grid's offset into a one-based page, e.g. skip 50 and top 25 give
                // 50 / 25 + 1 = 3; null skip counts as 0 and null top as 25.
                var pageNumber = (skip ?? 0) / (top ?? 25) + 1;
                var applicationsOverviewPaging = await VelverenRepo.GetApplications(application_status, name, last_name, first_name, organizationId, tax_number, book_number, pageNumber, top);
                applications = applicationsOverviewPaging.Results.ToList();
                count = applicationsOverviewPaging.Count ?? 0;

                // Saved only after the fetch succeeds, so Export uses the filters of the rows that
                // are shown.
                filter_last_tax_number = tax_number;
                filter_last_name = name;
                filter_last_application_status = application_status;
                filter_last_last_name = last_name;
                filter_last_first_name = first_name;
                filter_last_organizationId = organizationId;
                filter_last_book_number = book_number;

            }
            catch (System.Exception)
            {
                // On failure, the previous rows, count and stored filters stay as they were, and
                // the next reload fetches again even with the same filters.
                lastFilter = "/";
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = $"Σφάλμα",
                    Detail = $"Σφάλμα φορτώνοντας τις Αιτήσεις"
                });
            }
        }

        /// <summary>
        /// Called by the grid on every load request (paging, filtering); it fetches only when the
        /// filter key differs from the last one.
        /// </summary>
        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            try
            {

                string application_status = null;
                string organizationId = null;
                string tax_number = null;
                string last_name = null;
                string first_name = null;
                string name = null;
                string book_number = null;


                // Each filter is read once; a later filter on the same property overwrites an
                // earlier one.
                if (args.Filters != null)
                {
                    foreach (var filterItem in args.Filters)
                    {
                        if (filterItem != null && filterItem.FilterValue != null)
                        {
                            // Status is set from currentAppStatus and this is a separate if, so
                            // the else-if chain below still runs for the same item.
                            if (filterItem.Property == "Application_status" && currentAppStatus != null)
                            {
                                application_status = ((int)currentAppStatus).ToString();
                            }
                            if (filterItem.Property == "Organization")
                            {
                                organizationId = filterItem.FilterValue.ToString();
                            }
                            else if (filterItem.Property == "Tax_number")
                            {
                                tax_number = filterItem.FilterValue.ToString();
                                // Text shorter than three characters becomes an empty string, not
                                // null, so it is still passed to the repository. The same rule
                                // applies to last, first and full name; organization and book
                                // number have no minimum.
                                if (tax_number != null && tax_number.Length < 3)
                                {
                                    tax_number = "";
                                }
                            }
                            else if (filterItem.Property == "Last_name")
                            {
                                last_name = filterItem.FilterValue.ToString();
                                if (last_name != null && last_name.Length < 3)
                                {
                                    last_name = "";
                                }
                            }
                            else if (filterItem.Property == "First_name")
                            {
                                first_name = filterItem.FilterValue.ToString();
                                if (first_name != null && first_name.Length < 3)
                                {
                                    first_name = "";
                                }
                            }
                            else if (filterItem.Property == "Name")
                            {
                                name = filterItem.FilterValue.ToString();
                                if (name != null && name.Length < 3)
                                {
                                    name = "";
                                }
                            }
                            else if (filterItem.Property == "Book_number")
                            {
                                book_number = filterItem.FilterValue.ToString();
                            }
                        }
                    }
                }

                // Key of all filters plus the window. For example, organization "7", tax number
                // "12" cut to empty, skip 50 and top 25 give "/7/////#50;25", so a new page or a
                // new filter gives a new key.
                string filter = $"{application_status ?? ""}/{organizationId ?? ""}/{tax_number ?? ""}/{last_name ?? ""}/{first_name ?? ""}/{name ?? ""}/{book_number ?? ""}#{args.Skip};{args.Top}";
                bool skipFilter = true;
                if (lastFilter != filter)
                {
                    skipFilter = false;
                    // lastFilter is stored before the fetch; RefreshData resets it on failure so a
                    // retry with the same key still fetches.
                    lastFilter = filter;
                }

                Console.WriteLine($"Filtering: {filter}  Page:{args.Skip / args.Top}, Size:{args.Top} SkipFilter:{skipFilter}");


                // An equal key means nothing changed, so the rows already loaded stay and no
                // request is made.
                if (skipFilter == false)
                    await RefreshData(application_status, name, last_name, first_name, organizationId, tax_number, book_number, args.Skip, args.Top);
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = $"Σφάλμα",
                    Detail = $"Σφάλμα φορτώνοντας τις Αιτήσεις"
                });
            }
        }


        protected async Task AddButtonClick(MouseEventArgs args)
        { }

        /// <summary>
        /// Awaits the cascading authentication state and checks that the user has an authenticated
        /// identity.
        /// </summary>
        private async Task<bool> IsAuthenticated()
        {
            ClaimsPrincipal user = (await AuthState).User;
            if (user.Identity != null && user.Identity.IsAuthenticated)
                return true;
            return false;
        }


        /// <summary>
        /// Does nothing if the user is not authenticated; otherwise the mode picks the target page
        /// and the app's id goes into the route.
        /// </summary>
        protected async Task GridAppButtonClick(MouseEventArgs args, ApplicationOverviewDto app)
        {
            try
            {
                Console.WriteLine($"Selected app {app.Id}");
                if (await IsAuthenticated() == false)
                    return;

                if (isMisthotiria)
                    NavigationManager.NavigateTo($"/misthotiria-create/AppId/{app.Id}");
                else
                    NavigationManager.NavigateTo($"/offer-edit/0/AppId/{app.Id}");
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = $"Λάθος",
                    Detail = $"Αδυναμία εμφάνισης αίτησης / προσφοράς"
                });
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions; the try/catch here reports
        /// them as a notification.
        /// </summary>
        public async void Export(string type)
        {
            try
            {

            // count is the total from the last successful load, not the rows on the current page,
            // so the threshold of 100 applies to the whole filtered set.
            if (count > 100)
            {
                var confirm = await DialogService.Confirm($"Η διαδικασία export για {count} εγγραφές είναι χρονοβόρα. Είστε σίγουρος ότι θέλετε να προχωρήσετε", "Επιβεβαίωση");
                if (confirm == false)
                {
                    return;
                }
            }
            if (count > 100)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = $"Σφάλμα",
                    Detail = $"Αδυναμία export για {count} εγγραφές. Μειώστε τον αριθμό των εγγραφών."
                });
                await DialogService.Alert($"Αδυναμία export για {count} εγγραφές. Μειώστε τον αριθμό των εγγραφών.", "Σφάλμα", new AlertOptions() { OkButtonText = "OK" });
                return;
            }

            // Sends the filters saved by the last successful RefreshData, not any filter the user
            // has typed but not yet loaded.
            var stream = await VelverenRepo.GetApplicationsExport(type,
                                                             filter_last_application_status, filter_last_name, filter_last_last_name, filter_last_first_name,
                                                             filter_last_organizationId, filter_last_tax_number, filter_last_book_number);
            if (type == "csv")
            {
                await DownloadFile.ExportToFileAsync(JSRuntime, stream, type, "export");
            }
            else
            {
                await DownloadFile.ExportToFileAsync(JSRuntime, stream, type, "export");
            }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = $"Σφάλμα",
                    Detail = $"Αδυναμία export αιτήσεων"
                });
            }
        }

        /// <summary>
        /// Removes the interceptor event registered in OnInitializedAsync when the component is
        /// torn down.
        /// </summary>
        public void Dispose()
        {
            Interceptor.DisposeEvent();
        }
    }
}
