/*
 * Shows a paged, filterable grid of payments, lets users move payments between VelverenReady and
 * BankPending one at a time or in a batch, opens the edit page and exports the rows that match the
 * last loaded filters. On init the component reads the user's roles, loads organization data into
 * the shared store and builds the organization combo. The grid's LoadData callback gathers the
 * column filters and the current* fields that the filter templates write, builds a key string, and
 * calls RefreshData only when that key differs from lastFilter. RefreshData fills payments and
 * count and records its arguments in the filter_last_* fields that Export reads. Setting
 * lastFilter to a value no key can equal forces the next load to fetch even when the filters are
 * unchanged. The markup is built by hand in BuildRenderTree, and Dispose undoes the interceptor
 * registration made in OnInitializedAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Billing.Client.HttpRepository;
using Billing.Client.Helpers;
using Billing.Client.Services;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using Billing.Shared.RequestFeatures;
using Radzen.Blazor.Rendering;
using System.Drawing;
using System.Globalization;

namespace Billing.Client.Pages.Payments
{
    /// <summary>
    /// The page is served at /payments. Because the component implements IDisposable, Blazor calls
    /// Dispose when the user leaves the page.
    /// </summary>
    [Route("/payments")]
  
    public class Payments :ComponentBase, IDisposable
    {
       
        /// <summary>
        /// The filter_last_* fields hold the arguments of the last successful RefreshData. Export
        /// sends them, so an export matches the rows last fetched and not filter edits that have
        /// not been loaded yet.
        /// </summary>
        private string filter_last_tax_number = "";
        private string filter_last_name = "";
        private string filter_last_username = "";
        private List<string> columns = new List<string>() { "DateCreated", "BankDate", "Tax_number", "Tax_office", "Last_name", "First_name", "Father_name", "Name", "Iban", "MobilePhone", "PaymentType", "PaymentState", "Amount", "Remainder", "UserName", "OrganizationId" };
        /// <summary>
        /// Key of the last filter and page combination that Grid0LoadData fetched. Every real key
        /// contains "/#", so "/" (set here and after a failed fetch) and "" (set after state
        /// changes) can never match one, and the next load fetches again.
        /// </summary>
        private String lastFilter = "/";
        /// <summary>
        /// Organization id sent with the last fetch. It stays 0, the same default RefreshData uses,
        /// unless an organization was picked and parsed as a number.
        /// </summary>
        private int? filter_last_org_id = 0;

        /// <summary>
        /// Cascaded authentication state. Role checks await it on init and again in the click
        /// handlers, so those handlers see the roles as they are at the time of the click.
        /// </summary>
        [CascadingParameter]
        public Task<AuthenticationState> AuthState { get; set; }


        [Inject] protected IJSRuntime JSRuntime { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected DialogService DialogService { get; set; }
        [Inject] protected TooltipService TooltipService { get; set; }
        [Inject] protected ContextMenuService ContextMenuService { get; set; }
        [Inject] protected NotificationService NotificationService { get; set; }
        /// <summary>
        /// Its RegisterEvent call in OnInitializedAsync is paired with DisposeEvent in Dispose. One
        /// without the other would leave the registration unbalanced.
        /// </summary>
        [Inject] public HttpInterceptorService Interceptor { get; set; }
        [Inject] public IPaymentHttpRepository PaymentRepo { get; set; }
        /// <summary>
        /// Its Organization map is keyed by the id as a string. GetOrganizationData fills it, and
        /// GetOrganizationName and the organization combo read it.
        /// </summary>
        [Inject] private IVelverenUniverseStore VelverenUniverseStore { get; set; }
        /// <summary>
        /// AllowEdit compares AuthUser.Id with a payment's UserId to let the creator of a payment
        /// edit it.
        /// </summary>
        [Inject] public IAuthenticationService AuthenticationService { get; set; }

        /// <summary>
        /// The rows of the current page, bound to the grid's Data. Each successful fetch replaces
        /// them, and a null result becomes an empty list.
        /// </summary>
        protected IEnumerable<PaymentDto> payments;
        /// <summary>
        /// Rows ticked in the grid, bound to its Value and ValueChanged. Null means nothing is
        /// selected. The header checkbox sets it either to a copy of the current page or to null,
        /// and switching to all payments clears it.
        /// </summary>
        protected IList<PaymentDto?> selectedPayments;
        /// <summary>
        /// Assigned by the component reference capture at the end of BuildRenderTree. It stays null
        /// until the first render, so any method that calls Reload must run after that render.
        /// </summary>
        protected RadzenDataGrid<PaymentDto> grid0;
        /// <summary>
        /// Total number of matching payments across all pages. The grid's pager uses it to compute
        /// the page count.
        /// </summary>
        protected int count;
        /// <summary>
        /// These three role flags are set once in OnInitializedAsync. They control button and
        /// column visibility and feed AllowEdit.
        /// </summary>
        protected Boolean UserIsAdmin = false;
        protected Boolean UserIsKYDAdmin = false;
        protected Boolean UserIsKYDEmployee = false;
        protected Boolean AllowAddEditPayment = false;
        /// <summary>
        /// Bound to the all-payments switch. While it is false, RefreshData always asks for payment
        /// state 0, and only then are the checkbox column and the batch button usable.
        /// </summary>
        protected Boolean GetAllPayments = false;
        private IEnumerable<int> values = new[] { 1 };
        /// <summary>
        /// The filter values for state, type and category are written by the column dropdowns. The
        /// "no filter" entry yields -1, which the matching change handler turns into null. A null
        /// value adds nothing to the load key and is passed to RefreshData as null.
        /// </summary>
        protected short? currentPaymentState = null;
        protected short? currentPaymentType = null;
        protected short? currentPaymentCategory = null;
        /// <summary>
        /// Stored as a string because the combo values are strings. Grid0LoadData parses it into an
        /// int before sending it.
        /// </summary>
        protected string currentOrgId;
        /// <summary>
        /// Bound to the two date pickers. Only the date part, formatted yyyy-MM-dd, goes into the
        /// load key.
        /// </summary>
        private DateTime? currentDateCreated;
        private DateTime? currentDateBank;
        protected Boolean isIbanValid;
        protected Boolean errorVisible = false;
        /// <summary>
        /// A lazy query built in OnInitializedAsync. It is evaluated each time the dropdown
        /// enumerates it.
        /// </summary>
        protected IEnumerable<object> comboOrganizations;
        /// <summary>
        /// Semicolon-joined column indexes built by OnChangeList and sent with every export. It
        /// stays an empty string until OnChangeList runs.
        /// </summary>
        private string exportColumns = "";
        private short? filter_last_paymentState;
        private short? filter_last_paymentType;
        private short? filter_last_paymentCategory;
        private DateTime? filter_last_dateCreated = null;
        private DateTime? filter_last_dateBank = null;

        /// <summary>
        /// Reload causes the grid to call Grid0LoadData. That method fetches only if the filter key
        /// has changed since the last load.
        /// </summary>
        private void OnDateFilterChanged(object args)
        {
            grid0.Reload();
        }


        /// <summary>
        /// Runs once, before the first render. Each role is checked separately, so a user can hold
        /// several flags at the same time.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (await AuthHelper.IsAuthenticatedAsAdmin(AuthState))
            {
                UserIsAdmin = true;
            }

            if (await AuthHelper.IsAuthenticatedAsRole(AuthState, new string[] { UserAuthHelper.KYDAdminRole }))
            {
                UserIsKYDAdmin = true;
            }

            if (await AuthHelper.IsAuthenticatedAsRole(AuthState, new string[] { UserAuthHelper.KYDEmployeeRole }))
            {
                UserIsKYDEmployee = true;
            }

            // A user with any one of the three roles can add payments. Edits are checked per row
            // by AllowEdit.
            AllowAddEditPayment = UserIsAdmin || UserIsKYDAdmin || UserIsKYDEmployee;

            // Awaited before the combo is built and before the first render, so the store already
            // holds organizations when the query and the Organization column read it.
            await VelverenUniverseStore.GetOrganizationData();

            comboOrganizations = GetOrganizationComboText();

            // Paired with DisposeEvent in Dispose.
            Interceptor.RegisterEvent();
        }
        /// <summary>
        /// Fetches one page of payments with the given filters and records them for Export. With no
        /// arguments, as OnChange calls it, it asks for page 1 of 25 rows with every filter at its
        /// default and overwrites the filter_last_* fields with those defaults.
        /// </summary>
        protected async Task RefreshData(
            int? orgId = 0,
            string tax_number = "",
            string name = "",
            string username = "",
            short? paymentState = 0,
            short? paymentType = 0,
            short? paymentCategory = 0,
            DateTime? dateCreated = null,
            DateTime? dateBank=null,
            int? skip = 0,
            int? top = 25)
        {
            try
            {
                // Turns the grid's row offset into a 1-based page number. For example, skip 50 and
                // top 25 give 50 / 25 + 1 = 3, and skip 0 gives page 1. A top of 0 throws
                // DivideByZeroException, which the catch below turns into the error notification.
                var pageNumber = (skip ?? 0) / (top ?? 25) + 1;
                PaymentPagingDto result;
                // With the switch on, the chosen payment state is sent as given. With it off,
                // state 0 is sent whatever the dropdown holds, so the selectable list is limited
                // to that state. The recorded state follows what was actually sent, so Export asks
                // for the same rows.
                if (GetAllPayments == true)
                {
                    result = await PaymentRepo.GetPayments(orgId, tax_number, name, username, paymentState, paymentType, paymentCategory,dateCreated, dateBank , pageNumber, top);
                    filter_last_paymentState = paymentState;
                }
                else
                {
                    result = await PaymentRepo.GetPayments(orgId, tax_number, name, username, 0, paymentType, paymentCategory, dateCreated, dateBank, pageNumber, top);
                    filter_last_paymentState = 0;
                }




                // A null result or a null Results list leaves an empty grid with a count of 0
                // instead of keeping the previous page.
                payments = result?.Results ?? new List<PaymentDto>();
                count = result?.Count ?? 0;
                // The filters are recorded only after the fetch succeeded. If it throws, the
                // previous values stay and Export keeps using them.
                filter_last_tax_number = tax_number;
                filter_last_name = name;
                filter_last_username = username;


                filter_last_paymentType = paymentType;
                filter_last_paymentCategory = paymentCategory;
                filter_last_dateCreated = dateCreated;
                filter_last_dateBank = dateBank;

                filter_last_org_id = orgId;

            }
            catch (Exception ex)
            {
                // A failed load is fetched again on the next reload, even with the same filters.
                lastFilter = "/";
                // Only notifies the user. payments and count keep their previous values, so the
                // grid still shows the last loaded page.
                NotificationService.Notify(new NotificationMessage
                    { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = $"Αδυναμία εμφάνισης Πληρωμών" });
            }
        }

        /// <summary>
        /// The grid's LoadData handler, called on first display, on paging, on filter changes and
        /// on every Reload. It decides whether a new fetch is needed by comparing a key built from
        /// all filters and the page window with lastFilter.
        /// </summary>
        protected async Task Grid0LoadData(LoadDataArgs args)
        {
            try
            {
                // The text filters start as null and stay null when their column has no filter.
                // Null and "" both appear as nothing in the key.
                string tax_number = null;
                string name = null;
                string username = null;

                int? orgId = 0;

                if (args.Filters != null)
                {
                    foreach (var filter in args.Filters)
                    {
                        if (filter != null && filter.FilterValue != null)
                        {
                            // Text filter values shorter than 3 characters are sent as "". For
                            // example, a tax number filter of "12" fetches as if there were no tax
                            // number filter, while "123" is sent as typed.
                            if (filter.Property == "Tax_number")
                            {
                                tax_number = filter.FilterValue.ToString();
                                if (tax_number != null && tax_number.Length < 3)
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



                            // The value of the OrganizationId filter in args is not read. The id
                            // comes from currentOrgId, which the combo writes. If that value is
                            // null or not a number, orgId stays 0.
                            if (filter.Property == "OrganizationId" && currentOrgId != null)
                            {
                                if (Int32.TryParse(currentOrgId, out int result))
                                {
                                    orgId = result;
                                }
                            }
                        }
                    }
                }

                // Builds the key from every filter plus skip and top. For example, tax number
                // "123456789" on the first page of 50 rows, with no other filter, gives
                // "123456789/////  /#0;50". Paging changes the part after "#", so moving to
                // another page always fetches.
                string selectedFilter = $"{tax_number ?? ""}/{name ?? ""}/{username ?? ""}/{currentPaymentState?.ToString() ?? ""}/{currentPaymentType?.ToString() ?? ""}/{currentPaymentCategory?.ToString() ?? ""}{currentDateCreated?.ToString("yyyy-MM-dd") ?? ""} {currentDateBank?.ToString("yyyy-MM-dd") ?? ""} {currentOrgId?.ToString()}/#{args.Skip};{args.Top}";

                var skipFilter = true;
                // A repeated LoadData with an identical key, such as the grid reloading after a
                // render, does not fetch again and keeps the current rows.
                if (lastFilter != selectedFilter)
                {
                    skipFilter = false;
                    lastFilter = selectedFilter;
                }

                Console.WriteLine($"Filtering: {selectedFilter}  Page:{args.Skip / args.Top}, Size:{args.Top} SkipFilter:{skipFilter}");

                if (skipFilter == false)
                {
                    // The date, state, type and category filters come from the current* fields,
                    // not from args.Filters. The three text filters are passed after the
                    // 3-character rule has been applied.
                    await RefreshData(orgId, tax_number, name, username, currentPaymentState, currentPaymentType, currentPaymentCategory,  currentDateCreated, currentDateBank, args.Skip, args.Top);
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised here, before or outside RefreshData, reach this catch.
                // RefreshData handles its own failures.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Σφάλμα", Detail = $"Σφάλμα φορτώνοντας τις Πληρωμές" });
            }
        }


        /// <summary>
        /// Looks the id up as a string key in the store. For example, id 12 becomes "12 - "
        /// followed by the description. A null id or an id not in the store gives an empty string.
        /// </summary>
        protected string GetOrganizationName(int? orgId)
        {

            if (orgId != null)
            {
                bool successOrganization = VelverenUniverseStore.Organization.TryGetValue(orgId.Value.ToString(), out var organization);

                if (successOrganization)
                {
                    return organization.id + " - " + organization.description;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Each organization becomes a Text and Value pair whose Value is the id. An extra entry
        /// with an empty Value stands for all organizations. Sorting by Value puts that entry
        /// first, because "" orders before any non-empty string. Choosing it sets currentOrgId to
        /// "", which OnSelectedOrganizationChange turns into null.
        /// </summary>
        private IEnumerable<object> GetOrganizationComboText()
           {
            return VelverenUniverseStore.Organization.Values
                                       .Select(t => new { Text = (t.id + " - " + t.description), Value = t.id })
                                       .Append(new { Text = "(Ολα)", Value = "" })
                                       .OrderBy(t => t.Value);
        }

        /// <summary>
        /// Checks the roles of AllowAddEditPayment again when clicked rather than reading it.
        /// </summary>
        protected async Task AddButtonClick(MouseEventArgs args)
        {
            // Any one of the three roles is enough. The navigation uses id 0.
            if (await AuthHelper.IsAuthenticatedAsRole(AuthState, new string[] { UserAuthHelper.AdministratorRole, UserAuthHelper.KYDAdminRole, UserAuthHelper.KYDEmployeeRole }))
            {
                NavigationManager.NavigateTo("/payment-edit/0", forceLoad:false, replace:false);
            }
        }

        /// <summary>
        /// Navigates only when AllowEdit passes for the row, the same rule that hides the grid's
        /// edit button.
        /// </summary>
        protected async Task EditRow(PaymentDto args)
        {
            if (AllowEdit(args))
            {
                NavigationManager.NavigateTo($"/payment-edit/{args.Id}", forceLoad: false, replace: false);
            }
        }

        /// <summary>
        /// Handles the edit button in each row. It checks only that the user is authenticated,
        /// because the button is shown only where AllowEdit is true.
        /// </summary>
        protected async Task GridEditButtonClick(MouseEventArgs args, PaymentDto service)
        {
            if (await AuthHelper.IsAuthenticated(AuthState))
            {
                NavigationManager.NavigateTo($"/payment-edit/{service.Id}", forceLoad: false, replace: false);
            }
        }

        /// <summary>
        /// Uses Name when it has text and falls back to Last_name. For example, an empty Name with
        /// Last_name "X" shows "X".
        /// </summary>
        public string GetName(PaymentDto context)
        {
            if (!string.IsNullOrEmpty(context.Name))
            {
                return context.Name;
            }

            return context.Last_name;
        }

        /// <summary>
        /// Only types 0 to 5 are looked up in PaymentTypeNames. Any other value shows as an empty
        /// string instead of indexing outside that range.
        /// </summary>
        public string GetPaymentName(short paymentType)
        {
            if (paymentType < 0 || paymentType > 5)
                return "";

            return PaymentHelper.PaymentTypeNames[paymentType];
        }

        /// <summary>
        /// Guards the index into PaymentCategoryNames with the enum's None and Other bounds. A
        /// value outside them shows as an empty string.
        /// </summary>
        public string GetPaymentCategory(short paymentCategory)
        {
            if (paymentCategory < (short)PaymentCategory.None || paymentCategory > (short)PaymentCategory.Other)
                return "";

            return PaymentHelper.PaymentCategoryNames[paymentCategory];
        }

        
         /// <summary>
         /// A negative id shows as an empty string, and any other id as its decimal text.
         /// </summary>
         public string GetPaymentOrgId(int orgId)
         {
            if (orgId < 0)
                return "";

            return orgId.ToString();
        }

        void OnFilter(DataGridColumnFilterEventArgs<PaymentDto> filter)
        {
        }

        /// <summary>
        /// Guards the index into PaymentStateNames with the VelverenReady and Deleted bounds. A
        /// value outside them gives an empty string.
        /// </summary>
        public string GetPaymentState(short paymentState)
        {
            if (paymentState < (short)PaymentState.VelverenReady || paymentState > (short)PaymentState.Deleted)
                return "";

            return PaymentHelper.PaymentStateNames[paymentState];
        }

        /// <summary>
        /// True only for BankPending, which is the checked position of the send-to-bank toggle.
        /// </summary>
        private Boolean isSendToBank(short paymentState)
        {
            if (paymentState == (short)PaymentState.BankPending)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates a single row when its send-to-bank toggle changes. On failure the previousState
        /// captured here is written back, so the row does not show a state the server did not
        /// accept.
        /// </summary>
        protected async Task OnSendToBankChange(PaymentDto payment, bool value)
        {
            var previousState = payment.PaymentState;
            try
            {
                // Checked means BankPending and unchecked means VelverenReady. The row object is
                // changed before the request is sent, and given its state back when that fails.
                payment.PaymentState = value == true ? (short)PaymentState.BankPending : (short)PaymentState.VelverenReady;

                HttpResponseMessage? responseMessage = null;

                responseMessage = await PaymentRepo.UpdatePayment(payment);

                // A success reloads the grid. The reload is not awaited, so this method can return
                // before the new rows arrive.
                if (responseMessage != null && responseMessage.IsSuccessStatusCode == true)
                {
                    grid0.Reload();
                }
                else
                {
                    // Here the server answered with a failure status and ReasonPhrase is shown. If
                    // the response is null, reading ReasonPhrase throws and the catch below
                    // restores the state and notifies instead.
                    payment.PaymentState = previousState;
                    NotificationService.Notify(new NotificationMessage
                        { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = responseMessage.ReasonPhrase });
                }
            }
            catch (Exception ex)
            {
                // Restores the row and sets errorVisible whenever the update call or the code
                // around it throws.
                payment.PaymentState = previousState;
                errorVisible = true;
                NotificationService.Notify(new NotificationMessage
                { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = "Αδυναμία αποστολής Πληρωμής στην Τράπεζα" });
            }
        }

        /// <summary>
        /// True for VelverenReady and BankPending, the two states the send-to-bank toggle switches
        /// between.
        /// </summary>
        private Boolean isPendingBankAllowed(short paymentState)
        {
            if (  paymentState == (short)PaymentState.VelverenReady || paymentState == (short)PaymentState.BankPending )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enables the batch button. Only null counts as no selection, so an empty non-null list
        /// still returns true. With the switch on it returns false, because rows in any state could
        /// be selected then.
        /// </summary>
        protected bool IsPaymentSelected()
        {
            if (selectedPayments == null || GetAllPayments == true)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Delete permission follows the same rules as edit.
        /// </summary>
        protected bool AllowDelete(PaymentDto payment)
        {
            return AllowEdit(payment);
        }

        /// <summary>
        /// Payments with organization 0 can be edited only by an admin. For any other organization,
        /// an admin, a KYD admin or the user whose Id equals the payment's UserId may edit. For
        /// example, a non-admin creator may edit a payment of organization 5 but not a payment of
        /// organization 0.
        /// </summary>
        protected bool AllowEdit(PaymentDto payment)
        {
            if (payment.OrganizationId == 0 && UserIsAdmin == true)
                return true;

            if (payment.OrganizationId != 0)
            {
                if (UserIsAdmin == true || UserIsKYDAdmin == true || payment.UserId == AuthenticationService.AuthUser.Id)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Handles the all-payments switch. The selection is cleared when switching on, because the
        /// checkbox column is hidden then. RefreshData without arguments first loads page 1
        /// unfiltered. Clearing lastFilter then makes the awaited grid reload fetch again with the
        /// grid's own page and the current filters, so two fetches run in order.
        /// </summary>
        protected async void OnChange(bool? value, string name)
        {
            if (name == "AllPayments")
            {
                // A null value becomes false. The switch's ValueChanged binding also writes this
                // field.
                GetAllPayments = value ?? default;
                if (GetAllPayments == true && selectedPayments != null)
                    selectedPayments.Clear();

                await RefreshData();

                lastFilter = "";

                await grid0.Reload();
            }
        }
        private void OnDateCreatedFilterChanged(object value)
        {
            if (currentDateCreated == null)
                currentDateCreated = null;
        }

        private void OnDateBankFilterChanged(object value)
        {
            if (currentDateBank == null)
                currentDateBank = null;
        }

        /// <summary>
        /// Clearing the combo or picking the all entry gives an empty string, which is turned into
        /// null. Grid0LoadData then skips parsing and sends organization 0.
        /// </summary>
        private void OnSelectedOrganizationChange(object value)
            {
            if (string.IsNullOrEmpty(currentOrgId))
                currentOrgId = null;
        }

        /// <summary>
        /// -1 is the value of the blank first entry from GetPaymentStateComboText, and it means no
        /// filter. The type and category handlers below do the same for their own combos.
        /// </summary>
        private void OnSelectedPaymentStateChange(object value)
        {
            if (currentPaymentState == -1)
                currentPaymentState = null;
            
        }

        private void OnSelectedPaymentTypeChange(object value)
        {
            if (currentPaymentType == -1)
                currentPaymentType = null;
        }

        private void OnSelectedPaymentCategoryChange(object value)
        {
            if (currentPaymentCategory == -1)
                currentPaymentCategory = null;
        }

        /// <summary>
        /// Lists every PaymentState value, naming each from PaymentStateNames by its enum value.
        /// VelverenReady gets empty text and is sent as 0. A leading entry with value -1 stands for "no
        /// filter".
        /// </summary>
        private IEnumerable<KeyValuePair<string, short>> GetPaymentStateComboText()
        {

            var list = Enum.GetValues(typeof(PaymentState))
                           .Cast<PaymentState?>()
                           .Select(t => new KeyValuePair<string, short>(key: (t.Value == PaymentState.VelverenReady) ? ("") : (PaymentHelper.PaymentStateNames[(int)t]), value: (short)(t.Value == PaymentState.VelverenReady ? 0 : t)))
                           .ToList();

            // Inserted at index 0 so the blank "no filter" entry with value -1 is listed first,
            // above the state named 0.
            list.Insert(0, new KeyValuePair<string, short>("", -1));

            return list;
        }

        /// <summary>
        /// Builds the type dropdown the same way as the state one: None gets empty text and value
        /// 0, every other type is named from PaymentTypeNames by its enum value, and a leading -1
        /// entry means no filter.
        /// </summary>
        private IEnumerable<KeyValuePair<string, short>> GetPaymentTypeComboText()
        {

            var list = Enum.GetValues(typeof(PaymentType))
                           .Cast<PaymentType?>()
                           .Select(t => new KeyValuePair<string, short>(key: (t.Value == PaymentType.None) ? ("") : (PaymentHelper.PaymentTypeNames[(int)t]), value: (short)(t.Value == PaymentType.None ? 0 : t)))
                           .ToList();

            list.Insert(0, new KeyValuePair<string, short>("", -1));

            return list;
        }

        /// <summary>
        /// Builds the category dropdown the same way: None gets empty text and value 0, every other
        /// category is named from PaymentCategoryNames, and a leading -1 entry means no filter.
        /// </summary>
        private IEnumerable<KeyValuePair<string, short>> GetPaymentCategoryComboText()
        {

            var list = Enum.GetValues(typeof(PaymentCategory))
                           .Cast<PaymentCategory?>()
                           .Select(t => new KeyValuePair<string, short>(key: (t.Value == PaymentCategory.None) ? ("") : (PaymentHelper.PaymentCategoryNames[(int)t]), value: (short)(t.Value == PaymentCategory.None ? 0 : t)))
                           .ToList();

            list.Insert(0, new KeyValuePair<string, short>("", -1));

            return list;
        }

        /// <summary>
        /// Called by the two export buttons with "excel" or "csv". The stream is built from the
        /// filter_last_* fields and exportColumns, and it is handed to DownloadFile under the base
        /// name "export". Because the method is async void, its try/catch is the only place its
        /// errors are handled.
        /// </summary>
        public async void Export(string type)
        {
            try
            {
            Stream data = await PaymentRepo.GetPaymentsExport(type, filter_last_org_id, filter_last_tax_number,  filter_last_name, filter_last_username, filter_last_paymentState, filter_last_paymentType, filter_last_paymentCategory,filter_last_dateCreated, filter_last_dateBank, exportColumns);


            if (type == "csv")
            {
                await DownloadFile.ExportToFileAsync(JSRuntime, data, type, "export");
            }
            else
            {
                await DownloadFile.ExportToFileAsync(JSRuntime, data, type, "export");
                
            }
          
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = "Αδυναμία export Πληρωμών" });
            }
        }


        /// <summary>
        /// Undoes the interceptor registration made in OnInitializedAsync.
        /// </summary>
        public void Dispose()
        {
            Interceptor.DisposeEvent();
        }

        /// <summary>
        /// Joins the chosen column indexes with semicolons for the export request. For example, 1,
        /// 3 and 5 give "1;3;5", and an empty choice gives "".
        /// </summary>
        void OnChangeList(IEnumerable<int> value)
        {
            exportColumns = string.Join<int>(";", value);
        }

        protected async Task GridExportButtonClick(MouseEventArgs args, UserDto user)
        {
        }

        /// <summary>
        /// The checkbox column is shown only while the switch is off, the same condition under
        /// which IsPaymentSelected can enable the batch button.
        /// </summary>
        private Boolean isCheckBoxVisible()
        {
            return !GetAllPayments;
        }


        /// <summary>
        /// Updates run one at a time in selection order. Each success clears lastFilter and reloads
        /// the grid. A failed response gives the row its state back, shows its reason phrase and the
        /// loop moves on. An exception stops the loop with a notification, and updates already sent
        /// stay applied.
        /// </summary>
        protected async Task ProcessSelectedPayments()
        {
            try
            {
                // The batch button is disabled while the selection is null, so a click reaches
                // this loop only with a non-null list.
                foreach (var payment in selectedPayments)
                {
                    var previousState = payment.PaymentState;
                    // Each row is set to BankPending before its request, because the update sends
                    // the whole row object.
                    payment.PaymentState = (short)PaymentState.BankPending;

                    HttpResponseMessage? responseMessage = null;

                    responseMessage = await PaymentRepo.UpdatePayment(payment);

                    if (responseMessage != null && responseMessage.IsSuccessStatusCode == true)
                    {
                        // Each success forces a fresh fetch, so the sent rows drop out of the
                        // list, which is limited to state 0. With three rows that all succeed, the
                        // grid fetches three times.
                        lastFilter = "";
                        await grid0.Reload();
                    }
                    else
                    {
                        payment.PaymentState = previousState;
                        NotificationService.Notify(new NotificationMessage
                        { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = responseMessage.ReasonPhrase });
                    }
                }
                        
            }
            catch (Exception ex)
            {
                errorVisible = true;
                NotificationService.Notify(new NotificationMessage
                { Severity = NotificationSeverity.Error, Summary = $"Error", Detail = "Αδυναμία αποστολής Πληρωμών στην Τράπεζα" });
            }
        }

        /// <summary>
        /// Builds the markup by hand. The numbers passed to each call are fixed sequence numbers
        /// that Blazor uses to match elements between renders, so each must stay unique within its
        /// builder and must not change between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Page-scoped styles: spacing for form rows, popup width, and Radzen buttons without
            // forced text casing.
            builder.AddMarkupContent(0, "<style>\r\n    form .row {\r\n        margin-bottom: 16px;\r\n    }\r\n\r\n    form .popup {\r\n        width: 70%;\r\n    }\r\n\r\n    .rz-button {\r\n        text-transform: none;\r\n    }\r\n</style>\r\n\r\n");

            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(3, "Πληρωμές")));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row");
            builder.AddAttribute(6, "style", "margin-bottom: 1rem");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-12 col-md-6");
            builder.OpenComponent<RadzenText>(9);
            builder.AddAttribute(10, "Text", "Πληρωμές");
            builder.AddAttribute(11, "TextStyle", TextStyle.H3);
            builder.AddAttribute(12, "TagName", TagName.H1);
            builder.AddAttribute(13, "style", "margin: 0");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-12 col-md-6 justify-content-start justify-content-md-end");
            builder.AddAttribute(16, "style", "display: flex; align-items: center; flex-wrap: wrap; gap: 0.5rem");
            // The add button is shown by AllowAddEditPayment, which is computed once on init.
            // AddButtonClick still checks the roles again on click.
            builder.OpenComponent<RadzenButton>(17);
            builder.AddAttribute(18, "Icon", "add_circle_outline");
            builder.AddAttribute(19, "style", "margin-bottom: 10px");
            builder.AddAttribute(20, "Text", "Νέα Πληρωμή");
            builder.AddAttribute(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
            builder.AddAttribute(22, "Variant", Variant.Flat);
            builder.AddAttribute(23, "Visible", AllowAddEditPayment);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "row");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col-md-12");

            // Both export buttons call Export, which is async void, so the click does not wait for
            // the download to finish.
            builder.OpenComponent<RadzenButton>(28);
            builder.AddAttribute(29, "Text", "Export XLS");
            builder.AddAttribute(30, "Icon", "grid_on");
            builder.AddAttribute(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => Export("excel")));
            builder.AddAttribute(32, "class", "mb-4 me-2");
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(33);
            builder.AddAttribute(34, "Text", "Export CSV");
            builder.AddAttribute(35, "Icon", "wrap_text");
            builder.AddAttribute(36, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => Export("csv")));
            builder.AddAttribute(37, "class", "mb-4");
            builder.CloseComponent();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "style", "margin-bottom: 1rem");
            builder.AddAttribute(40, "class", "row");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "col-md-3");
            builder.OpenComponent<RadzenLabel>(43);
            builder.AddAttribute(44, "Text", "Όλες οι Πληρωμές");
            builder.AddAttribute(45, "Component", "desc");
            builder.AddAttribute(46, "style", "width: 100%");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "col-md-5");
            // Change runs OnChange, which reloads data. ValueChanged keeps GetAllPayments in sync
            // with the switch, so both write the same flag.
            builder.OpenComponent<RadzenSwitch>(49);
            builder.AddAttribute(50, "Change", EventCallback.Factory.Create<bool>(this, args => OnChange(args, "AllPayments")));
            builder.AddAttribute(51, "Value", GetAllPayments);
            builder.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => GetAllPayments = value));
            builder.AddAttribute(53, "ValueExpression", (Expression<Func<bool>>)(() => GetAllPayments));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Sends every selected row to BankPending through ProcessSelectedPayments. It is
            // disabled while nothing is selected or while the switch is on.
            builder.OpenComponent<RadzenButton>(54);
            builder.AddAttribute(55, "Disabled", !IsPaymentSelected());
            builder.AddAttribute(56, "Text", "Εκκρεμείς -> Τράπεζα");
            builder.AddAttribute(57, "Icon", "done");
            builder.AddAttribute(58, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ProcessSelectedPayments));
            builder.AddAttribute(59, "class", "mb-4");
            builder.CloseComponent();

            // Runs in LoadData mode: Data and Count come from fields filled by Grid0LoadData, and
            // with a page size of 50 each load asks for top 50. Sorting is off, so only filters
            // and paging change the load key.
            builder.OpenComponent<RadzenDataGrid<PaymentDto>>(60);
            builder.AddAttribute(61, "ColumnWidth", "140px");
            builder.AddAttribute(62, "AllowFiltering", true);
            builder.AddAttribute(63, "AllowColumnResize", true);
            builder.AddAttribute(64, "FilterMode", FilterMode.Advanced);
            builder.AddAttribute(65, "AllowPaging", true);
            builder.AddAttribute(66, "PageSize", 50);
            builder.AddAttribute(67, "PagerHorizontalAlign", HorizontalAlign.Left);
            builder.AddAttribute(68, "ShowPagingSummary", true);
            builder.AddAttribute(69, "AllowSorting", false);
            builder.AddAttribute(70, "AllowVirtualization", false);
            builder.AddAttribute(71, "Density", Density.Compact);
            builder.AddAttribute(72, "Filter", EventCallback.Factory.Create<DataGridColumnFilterEventArgs<PaymentDto>>(this, OnFilter));
            builder.AddAttribute(73, "Data", payments);
            builder.AddAttribute(74, "Count", count);
            builder.AddAttribute(75, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, Grid0LoadData));
            builder.AddAttribute(76, "SelectionMode", DataGridSelectionMode.Multiple);
            builder.AddAttribute(77, "Value", selectedPayments);
            // Row selection made in the grid writes selectedPayments back through this callback.
            builder.AddAttribute(78, "ValueChanged", EventCallback.Factory.Create<IList<PaymentDto>>(this, value => selectedPayments = value));
            builder.AddAttribute(79, "Columns", (RenderFragment)(gridColumns =>
            {
                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(80);
                gridColumns.AddAttribute(81, "Visible", isCheckBoxVisible());
                gridColumns.AddAttribute(82, "Width", "60px");
                gridColumns.AddAttribute(83, "Sortable", false);
                gridColumns.AddAttribute(84, "Filterable", false);
                gridColumns.AddAttribute(85, "HeaderTemplate", (RenderFragment)(header =>
                {
                    // The header box is false when nothing is selected, null when some rows on the
                    // page are not selected, and otherwise true if any page row is selected. For
                    // example, 2 of 3 rows selected gives null and all 3 give true. If the page is
                    // empty while a selection exists, the result is false.
                    bool? allSelected = selectedPayments == null || !selectedPayments.Any()
                        ? (bool?)false
                        : !payments.All(i => selectedPayments.Contains(i)) ? (bool?)null : payments.Any(i => selectedPayments.Contains(i));

                    header.OpenComponent<RadzenCheckBox<bool?>>(86);
                    header.AddAttribute(87, "TriState", false);
                    header.AddAttribute(88, "InputAttributes", new Dictionary<string, object>() { { "aria-label", "Select all items" } });
                    header.AddAttribute(89, "Value", allSelected);
                    // Ticking the header selects a copy of the current page. Unticking or an
                    // indeterminate value clears the selection to null.
                    header.AddAttribute(90, "Change", EventCallback.Factory.Create<bool?>(this, args => selectedPayments = args == true ? payments.ToList() : null));
                    header.CloseComponent();
                }));
                gridColumns.AddAttribute(91, "Template", (RenderFragment<PaymentDto>)(data => cell =>
                {
                    cell.OpenComponent<RadzenCheckBox<bool>>(92);
                    cell.AddAttribute(93, "TriState", false);
                    // Each cell box only mirrors whether its row is in selectedPayments. Changes
                    // to the selection arrive through the grid's ValueChanged.
                    cell.AddAttribute(94, "Value", selectedPayments != null && selectedPayments.Contains(data));
                    cell.AddAttribute(95, "InputAttributes", new Dictionary<string, object>() { { "aria-label", "Select item" } });
                    cell.CloseComponent();
                }));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(96);
                gridColumns.AddAttribute(97, "Property", "Tax_number");
                gridColumns.AddAttribute(98, "Title", "ΑΦΜ");
                gridColumns.AddAttribute(99, "Width", "70");
                gridColumns.AddAttribute(100, "Filterable", true);
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(101);
                gridColumns.AddAttribute(102, "Property", "Name");
                gridColumns.AddAttribute(103, "Title", "Επωνυμία");
                gridColumns.AddAttribute(104, "Width", "100");
                gridColumns.AddAttribute(105, "Filterable", true);
                // The column filters on Name but displays GetName, so rows without a Name show
                // their Last_name.
                gridColumns.AddAttribute(106, "Template", (RenderFragment<PaymentDto>)(data => cell => cell.AddContent(107, GetName(data))));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(108);
                gridColumns.AddAttribute(109, "Property", "First_name");
                gridColumns.AddAttribute(110, "Title", "Όνομα");
                gridColumns.AddAttribute(111, "Width", "70");
                gridColumns.AddAttribute(112, "Filterable", false);
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(113);
                gridColumns.AddAttribute(114, "Property", "Father_name");
                gridColumns.AddAttribute(115, "Title", "Πατρώνυμο");
                gridColumns.AddAttribute(116, "Width", "70");
                gridColumns.AddAttribute(117, "Filterable", false);
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(118);
                gridColumns.AddAttribute(119, "Property", "Amount");
                gridColumns.AddAttribute(120, "Title", "Τιμή");
                gridColumns.AddAttribute(121, "Width", "70");
                gridColumns.AddAttribute(122, "Filterable", false);
                // Formatted with en-US grouping and two decimals whatever the browser culture. For
                // example, 1234.5 shows as "1,234.50".
                gridColumns.AddAttribute(123, "Template", (RenderFragment<PaymentDto>)(payment => cell =>
                    cell.AddContent(124, string.Format(new CultureInfo("en-US"), "{0:#,##0.00}", payment.Amount))));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(125);
                gridColumns.AddAttribute(126, "Property", "Remainder");
                gridColumns.AddAttribute(127, "Title", "Υπόλοιπο");
                gridColumns.AddAttribute(128, "Width", "70");
                gridColumns.AddAttribute(129, "Filterable", false);
                gridColumns.AddAttribute(130, "Template", (RenderFragment<PaymentDto>)(payment => cell =>
                    cell.AddContent(131, string.Format(new CultureInfo("en-US"), "{0:#,##0.00}", payment.Remainder))));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(132);
                gridColumns.AddAttribute(133, "Property", "PaymentState");
                gridColumns.AddAttribute(134, "Title", "Κατάσταση Πληρωμής");
                gridColumns.AddAttribute(135, "Width", "120");
                gridColumns.AddAttribute(136, "Filterable", true);
                // The column's FilterValue mirrors currentPaymentState. The dropdown below writes
                // that field, and its Change handler turns the blank -1 entry into null.
                gridColumns.AddAttribute(137, "FilterValue", currentPaymentState);
                gridColumns.AddAttribute(138, "Template", (RenderFragment<PaymentDto>)(payment => cell => cell.AddContent(139, GetPaymentState(payment.PaymentState))));
                gridColumns.AddAttribute(140, "FilterTemplate", (RenderFragment<RadzenDataGridColumn<PaymentDto>>)(column => filter =>
                {
                    filter.OpenComponent<RadzenDropDown<short?>>(141);
                    filter.AddAttribute(142, "TextProperty", "Key");
                    filter.AddAttribute(143, "ValueProperty", "Value");
                    filter.AddAttribute(144, "Style", "width:100%;");
                    filter.AddAttribute(145, "Change", EventCallback.Factory.Create<object>(this, OnSelectedPaymentStateChange));
                    filter.AddAttribute(146, "Data", GetPaymentStateComboText());
                    filter.AddAttribute(147, "Value", currentPaymentState);
                    filter.AddAttribute(148, "ValueChanged", EventCallback.Factory.Create<short?>(this, value => currentPaymentState = value));
                    filter.AddAttribute(149, "ValueExpression", (Expression<Func<short?>>)(() => currentPaymentState));
                    filter.CloseComponent();
                }));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(150);
                gridColumns.AddAttribute(151, "Property", "PaymentType");
                gridColumns.AddAttribute(152, "Title", "Τύπος Πληρωμής");
                gridColumns.AddAttribute(153, "Width", "120");
                gridColumns.AddAttribute(154, "Filterable", true);
                // Mirrors currentPaymentType. The dropdown writes it, and -1 is turned into null
                // the same way as for state.
                gridColumns.AddAttribute(155, "FilterValue", currentPaymentType);
                gridColumns.AddAttribute(156, "Template", (RenderFragment<PaymentDto>)(payment => cell => cell.AddContent(157, GetPaymentName(payment.PaymentType))));
                gridColumns.AddAttribute(158, "FilterTemplate", (RenderFragment<RadzenDataGridColumn<PaymentDto>>)(column => filter =>
                {
                    filter.OpenComponent<RadzenDropDown<short?>>(159);
                    filter.AddAttribute(160, "TextProperty", "Key");
                    filter.AddAttribute(161, "ValueProperty", "Value");
                    filter.AddAttribute(162, "Style", "width:100%;");
                    filter.AddAttribute(163, "Change", EventCallback.Factory.Create<object>(this, OnSelectedPaymentTypeChange));
                    filter.AddAttribute(164, "Data", GetPaymentTypeComboText());
                    filter.AddAttribute(165, "Value", currentPaymentType);
                    filter.AddAttribute(166, "ValueChanged", EventCallback.Factory.Create<short?>(this, value => currentPaymentType = value));
                    filter.AddAttribute(167, "ValueExpression", (Expression<Func<short?>>)(() => currentPaymentType));
                    filter.CloseComponent();
                }));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(168);
                gridColumns.AddAttribute(169, "Property", "PaymentCategory");
                gridColumns.AddAttribute(170, "Title", "Κατηγορία Πληρωμής");
                gridColumns.AddAttribute(171, "Width", "120");
                gridColumns.AddAttribute(172, "Filterable", true);
                // Mirrors currentPaymentCategory. The dropdown writes it, and -1 is turned into
                // null the same way.
                gridColumns.AddAttribute(173, "FilterValue", currentPaymentCategory);
                gridColumns.AddAttribute(174, "Template", (RenderFragment<PaymentDto>)(payment => cell => cell.AddContent(175, GetPaymentCategory(payment.PaymentCategory))));
                gridColumns.AddAttribute(176, "FilterTemplate", (RenderFragment<RadzenDataGridColumn<PaymentDto>>)(column => filter =>
                {
                    filter.OpenComponent<RadzenDropDown<short?>>(177);
                    filter.AddAttribute(178, "TextProperty", "Key");
                    filter.AddAttribute(179, "ValueProperty", "Value");
                    filter.AddAttribute(180, "Style", "width:100%;");
                    filter.AddAttribute(181, "Change", EventCallback.Factory.Create<object>(this, OnSelectedPaymentCategoryChange));
                    filter.AddAttribute(182, "Data", GetPaymentCategoryComboText());
                    filter.AddAttribute(183, "Value", currentPaymentCategory);
                    filter.AddAttribute(184, "ValueChanged", EventCallback.Factory.Create<short?>(this, value => currentPaymentCategory = value));
                    filter.AddAttribute(185, "ValueExpression", (Expression<Func<short?>>)(() => currentPaymentCategory));
                    filter.CloseComponent();
                }));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(186);
                gridColumns.AddAttribute(187, "Property", "DateCreated");
                gridColumns.AddAttribute(188, "Title", "Ημερομηνία Δημιουργίας");
                gridColumns.AddAttribute(189, "Width", "100");
                gridColumns.AddAttribute(190, "Filterable", true);
                // The picker writes currentDateCreated directly. The grid's next load puts that
                // date into the key and the request.
                gridColumns.AddAttribute(191, "FilterValue", currentDateCreated);
                gridColumns.AddAttribute(192, "FilterTemplate", (RenderFragment<RadzenDataGridColumn<PaymentDto>>)(column => filter =>
                {
                    filter.OpenComponent<RadzenDatePicker<DateTime?>>(193);
                    filter.AddAttribute(194, "AllowClear", true);
                    filter.AddAttribute(195, "Change", EventCallback.Factory.Create<DateTime?>(this, args => OnDateCreatedFilterChanged(args)));
                    filter.AddAttribute(196, "Style", "width:100%;");
                    filter.AddAttribute(197, "DateFormat", "dd/MM/yyyy");
                    filter.AddAttribute(198, "Value", currentDateCreated);
                    filter.AddAttribute(199, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => currentDateCreated = value));
                    filter.AddAttribute(200, "ValueExpression", (Expression<Func<DateTime?>>)(() => currentDateCreated));
                    filter.CloseComponent();
                }));
                // Shows the creation time converted to local time, as dd/MM/yyyy.
                gridColumns.AddAttribute(201, "Template", (RenderFragment<PaymentDto>)(payment => cell =>
                    cell.AddContent(202, payment.DateCreated.ToLocalTime().ToString("dd/MM/yyyy"))));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(203);
                gridColumns.AddAttribute(204, "Property", "DateBank");
                gridColumns.AddAttribute(205, "Title", "Ημερομηνία Εκτέλεσης");
                gridColumns.AddAttribute(206, "Width", "100");
                gridColumns.AddAttribute(207, "Filterable", true);
                gridColumns.AddAttribute(208, "FilterValue", currentDateBank);
                gridColumns.AddAttribute(209, "FilterTemplate", (RenderFragment<RadzenDataGridColumn<PaymentDto>>)(column => filter =>
                {
                    filter.OpenComponent<RadzenDatePicker<DateTime?>>(210);
                    filter.AddAttribute(211, "AllowClear", true);
                    filter.AddAttribute(212, "Change", EventCallback.Factory.Create<DateTime?>(this, args => OnDateBankFilterChanged(args)));
                    filter.AddAttribute(213, "Style", "width:100%;");
                    filter.AddAttribute(214, "DateFormat", "dd/MM/yyyy");
                    filter.AddAttribute(215, "Value", currentDateBank);
                    filter.AddAttribute(216, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => currentDateBank = value));
                    filter.AddAttribute(217, "ValueExpression", (Expression<Func<DateTime?>>)(() => currentDateBank));
                    filter.CloseComponent();
                }));
                gridColumns.AddAttribute(218, "Template", (RenderFragment<PaymentDto>)(payment => cell =>
                {
                    // DateTime.MinValue marks a payment that has no bank date yet. It shows a
                    // centered dash instead of a date.
                    if (payment.DateBank == DateTime.MinValue)
                    {
                        cell.AddMarkupContent(219, "<span style=\" text-align: center;\"> - </span>");
                        return;
                    }

                    cell.AddContent(220, payment.DateBank.ToLocalTime().ToString("dd/MM/yyyy"));
                }));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(221);
                gridColumns.AddAttribute(222, "Property", "UserName");
                gridColumns.AddAttribute(223, "Title", "Χρηστης");
                gridColumns.AddAttribute(224, "Width", "100");
                gridColumns.AddAttribute(225, "Filterable", true);
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(226);
                gridColumns.AddAttribute(227, "Property", "OrganizationId");
                gridColumns.AddAttribute(228, "Title", "Κωδικός ΚΥΔ");
                gridColumns.AddAttribute(229, "Width", "200");
                gridColumns.AddAttribute(230, "Filterable", true);
                gridColumns.AddAttribute(231, "FilterValue", (object)currentOrgId);
                // The organization column and its filter are shown only to admins.
                gridColumns.AddAttribute(232, "Visible", UserIsAdmin);
                gridColumns.AddAttribute(233, "Template", (RenderFragment<PaymentDto>)(payment => cell => cell.AddContent(234, GetOrganizationName(payment.OrganizationId))));
                gridColumns.AddAttribute(235, "FilterTemplate", (RenderFragment<RadzenDataGridColumn<PaymentDto>>)(column => filter =>
                {
                    // A searchable grid dropdown over comboOrganizations. It writes currentOrgId
                    // as a string, and clearing it sets an empty value that
                    // OnSelectedOrganizationChange turns into null.
                    filter.OpenComponent<RadzenDropDownDataGrid<string>>(236);
                    filter.AddAttribute(237, "Data", comboOrganizations);
                    filter.AddAttribute(238, "TextProperty", "Text");
                    filter.AddAttribute(239, "ValueProperty", "Value");
                    filter.AddAttribute(240, "AllowClear", true);
                    filter.AddAttribute(241, "AllowFiltering", true);
                    filter.AddAttribute(242, "AllowFilteringByAllStringColumns", true);
                    filter.AddAttribute(243, "AllowSorting", true);
                    filter.AddAttribute(244, "ColumnWidth", "450px");
                    filter.AddAttribute(245, "Density", Density.Compact);
                    filter.AddAttribute(246, "Change", EventCallback.Factory.Create<object>(this, OnSelectedOrganizationChange));
                    filter.AddAttribute(247, "Value", (object)currentOrgId);
                    filter.AddAttribute(248, "ValueChanged", EventCallback.Factory.Create<string>(this, value => currentOrgId = value));
                    filter.AddAttribute(249, "ValueExpression", (Expression<Func<string>>)(() => currentOrgId));
                    filter.AddAttribute(250, "Columns", (RenderFragment)(comboColumns =>
                    {
                        comboColumns.OpenComponent<RadzenDropDownDataGridColumn>(251);
                        comboColumns.AddAttribute(252, "Property", "Value");
                        comboColumns.AddAttribute(253, "Title", "Κωδικός");
                        comboColumns.AddAttribute(254, "Width", "80px");
                        comboColumns.CloseComponent();

                        comboColumns.OpenComponent<RadzenDropDownDataGridColumn>(255);
                        comboColumns.AddAttribute(256, "Property", "Text");
                        comboColumns.AddAttribute(257, "Title", "Περιγραφή");
                        comboColumns.AddAttribute(258, "Width", "600px");
                        comboColumns.CloseComponent();
                    }));
                    filter.CloseComponent();
                }));
                gridColumns.CloseComponent();

                gridColumns.OpenComponent<RadzenDataGridColumn<PaymentDto>>(259);
                gridColumns.AddAttribute(260, "Filterable", false);
                gridColumns.AddAttribute(261, "Sortable", false);
                gridColumns.AddAttribute(262, "Width", "120px");
                gridColumns.AddAttribute(263, "TextAlign", TextAlign.Center);
                gridColumns.AddAttribute(264, "Template", (RenderFragment<PaymentDto>)(payment => cell =>
                {
                    cell.OpenComponent<RadzenButton>(265);
                    cell.AddAttribute(266, "ButtonStyle", ButtonStyle.Danger);
                    cell.AddAttribute(267, "Icon", "edit");
                    cell.AddAttribute(268, "Size", ButtonSize.Medium);
                    cell.AddAttribute(269, "Shade", Shade.Default);
                    cell.AddAttribute(270, "Variant", Variant.Flat);
                    // Shown only where AllowEdit passes. Stopping propagation keeps the click from
                    // bubbling to the row, so pressing edit does not also act as a row click.
                    cell.AddAttribute(271, "Visible", AllowEdit(payment));
                    cell.AddAttribute(272, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridEditButtonClick(args, payment)));
                    cell.AddEventStopPropagationAttribute(273, "onclick", true);
                    cell.CloseComponent();
                }));
                gridColumns.CloseComponent();
            }));
            // Stores the rendered grid in grid0 so that the handlers can call Reload on it.
            builder.AddComponentReferenceCapture(274, value => grid0 = (RadzenDataGrid<PaymentDto>)value);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
