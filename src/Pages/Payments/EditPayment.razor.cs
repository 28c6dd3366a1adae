/*
 * Razor component page that loads one payment by its route Id, or starts a new one when the Id is
 * 0, and lets the user edit holder details, service lines, payment type, state and category before
 * saving through the payment repository. OnInitializedAsync fills the payment, looks up the
 * holder's offer and builds the dropdown lists. After that, change handlers keep the shared fields
 * consistent: ServiceCodeChange prices a line, Recalc rebuilds Amount and Remainder from the
 * lines, and the UpdateXxxCombo methods switch dropdown entries on and off. IsPaymentReadonly and
 * fieldsReadonly decide what can be edited. BuildRenderTree builds the whole form by hand, and
 * PrintOrderButtonClick creates, shows and prints the payment-order HTML.
 */
using Append.Blazor.Printing;
using Billing.Client.Helpers;
using Billing.Client.HttpRepository;
using Billing.Client.Services;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using Billing.Shared.Payments;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Billing.Client.Pages.Payments
{
    /// <summary>
    /// Edit page for a single payment, reached at /payment-edit/{Id}. An Id of 0 opens an empty new
    /// payment, and any other value loads that payment. The Authorize attribute keeps the page from
    /// users who are not signed in. Finer role checks happen in code through AuthHelper.
    /// </summary>
    [Authorize]
    [Route("/payment-edit/{Id}")]
    public class EditPayment : ComponentBase
    {
        /// <summary>
        /// Route value, kept as a string. It is parsed with int.Parse both in OnInitializedAsync
        /// and in FormSubmit, so text that is not a number makes both methods throw into their
        /// catch blocks.
        /// </summary>
        [Parameter]
        public string Id { get; set; }
        /// <summary>
        /// Cascaded authentication state. AuthHelper checks it for the admin and KYDAdmin roles and
        /// for plain sign-in.
        /// </summary>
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
        public IPaymentHttpRepository PaymentRepo { get; set; }
        /// <summary>
        /// Configuration store. GetConfigData is awaited once in OnInitializedAsync, and
        /// ServiceCodeChange later reads the ECO61 and ECO74 bounds from its Config.Config
        /// dictionary.
        /// </summary>
        [Inject]
        IVelverenUniverseStore velverenUniverseStore { get; set; }

        [Inject]
        public IProductServiceHttpRepository ProductServiceRepo { get; set; }

        [Inject]
        public IOfferHttpRepository OfferRepo { get; set; }
        /// <summary>
        /// Gives the signed-in user's Id. AllowEdit compares it with a payment's UserId.
        /// </summary>
        [Inject]
        public IAuthenticationService AuthenticationService { get; set; }

        /// <summary>
        /// Set once in OnInitializedAsync. It widens AllowEdit, and GetOfferForAfm uses it to
        /// decide whether deleted offers are included.
        /// </summary>
        protected bool UserIsAdmin = false;
        /// <summary>
        /// True when the user holds UserAuthHelper.KYDAdminRole. In this class it is read only by
        /// AllowEdit.
        /// </summary>
        protected bool UserIsKYDAdmin = false;
        /// <summary>
        /// Shown through the danger RadzenAlert in BuildRenderTree. FormSubmit sets it when saving
        /// throws, and nothing in this class clears it again.
        /// </summary>
        protected bool errorVisible;
        protected PaymentDto payment;
        protected PaymentsLogDto paymentLog;
        protected IEnumerable<PaymentsLogDto> paymentLogs;
        /// <summary>
        /// Offer found for the holder's tax number, or null. It locks the holder fields and prices
        /// VELVEREN23 and ECO61 lines. When it is null, ValidateSelections asks about VELVEREN23
        /// and ECO74 lines.
        /// </summary>
        protected OfferDto lastOffer;
        protected IEnumerable<Object> servicesCombo;
        /// <summary>
        /// Dropdown sources built in OnInitializedAsync. UpdatePaymentStateCombo and
        /// UpdatePaymentTypeCombo later change the Disabled flag of single entries in place instead
        /// of rebuilding the lists.
        /// </summary>
        protected List<PaymentStateInfo> paymentStateCombo;
        protected List<PaymentTypeInfo> paymentTypeCombo;
        protected List<PaymentCategoryInfo> paymentCategoryCombo;
        protected IEnumerable<ProductServiceDto> services;
        protected IEnumerable<PaymentDto> payments;

        /// <summary>
        /// Locks the holder text rows built by BuildTextRow, but not the tax-number box. It is true
        /// when an offer was found at load time or in AfmChange, and AfmChange sets it back to
        /// false when a lookup finds no offer.
        /// </summary>
        protected bool fieldsReadonly = false;

        protected RadzenDataGrid<PaymentDto> grid0;
        protected RadzenDataGrid<PaymentsLogDto> grid1;

        /// <summary>
        /// Controls the payment-order button in BuildPaymentFieldset, which is disabled when this
        /// is false. UpdatePaymentTypeButton sets it from IsAllowedPaymentType.
        /// </summary>
        protected bool paymentButtonEnabled = true;

        protected string pageTitle = string.Empty;

        /// <summary>
        /// Recomputed from scratch by every ValidateSelections call. ECO74 lines with an offer set
        /// hasEcoScheme, and the other recognised lines set hasNormalProduct.
        /// </summary>
        protected bool hasEcoScheme = false;

        protected bool hasNormalProduct = false;

        /// <summary>
        /// Result of the last checkIban call. FormSubmit and ValidateForm always run checkIban
        /// first, so the value is never stale when they read it.
        /// </summary>
        protected bool isIbanValid = false;

        /// <summary>
        /// Last result of ValidateSelections. It becomes false only when the loop over the lines
        /// throws.
        /// </summary>
        protected bool isValidSelection= true;

        


        /// <summary>
        /// Captured in BuildFormButtons. FormSubmit disables it while a save is running and enables
        /// it again in finally. The null checks cover the time before the first render.
        /// </summary>
        protected RadzenButton submitButton;


        /// <summary>
        /// One entry per product service, shown as "code-name". UpdateServiceCombo disables the
        /// entries already used by a line, so the same service cannot be picked on two lines.
        /// </summary>
        protected IList<PaymentServiceInfo> paymentServicesCombo;

        protected bool isEmpty;

        /// <summary>
        /// HTML of the payment order that the dialog shows. PrintOrderButtonClick sets it before
        /// opening the dialog, and PrintHtml prints it.
        /// </summary>
        private MarkupString paymentMarkup;

        /// <summary>
        /// Loads everything the form needs, in order. It checks the roles, loads the config,
        /// creates or fetches the payment and its logs, and looks up the offer. It then loads the
        /// services and builds the four combo lists. Last it validates the lines silently and
        /// refreshes the combo flags. Any exception is logged and reported with one error
        /// notification, which can leave later fields unset.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The two role checks are independent, so a user can be both admin and KYDAdmin.
                if (await AuthHelper.IsAuthenticatedAsAdmin(AuthState))
                {
                    UserIsAdmin = true;
                }
               
                if (await AuthHelper.IsAuthenticatedAsRole(AuthState, UserAuthHelper.KYDAdminRole))
                {
                    UserIsKYDAdmin = true;
                }
               
                // Awaited before any pricing can happen, because ServiceCodeChange reads the ECO61
                // and ECO74 bounds from this config.
                await velverenUniverseStore.GetConfigData();
                // The route Id decides the mode. 0 gives a new payment, and any other number is
                // loaded from the repository.
                int paymentId = int.Parse(Id);
                if (paymentId == 0)
                {
                    pageTitle = "Νέα Πληρωμή";
                    // A new payment starts as an economic order in the CREATED state, stamped with
                    // the UTC creation time. It has no lines, so its Amount stays as the DTO's
                    // default until Recalc runs.
                    payment = new PaymentDto() { PaymentType = PaymentType.PAYMENT_TYPE_ECONOMIC_ORDER, PaymentState = PaymentState.STATE_CREATED, DateCreated = DateTime.UtcNow };
                }
                else
                {
                    pageTitle = "Διόρθωση Πληρωμής";
                    // An existing payment and its log entries are fetched with the same parsed Id.
                    payment = await PaymentRepo.GetPayment(paymentId);
                    paymentLogs = await PaymentRepo.GetPaymentLogs(paymentId);
                    // An offer is looked up only when the stored tax number has at least 9
                    // characters. Only an offer found locks the holder fields. A null Tax_number
                    // throws here.
                    if (payment.Tax_number.Length >= 9)
                    {
                        lastOffer = await GetOfferForAfm(payment.Tax_number);
                        fieldsReadonly = lastOffer != null;
                    }
                    // These two run before paymentStateCombo exists. UpdatePaymentStateCombo's
                    // exception is logged by its own catch, and the call at the end of this method
                    // repeats the work once the lists are built.
                    UpdatePaymentTypeButton();
                    UpdatePaymentStateCombo();
                }
                // The false argument is passed through to GetProductServices as it stands. The
                // services list feeds servicesCombo, paymentServicesCombo, and the lookups in
                // ServiceCodeChange, Recalc and GetServiceReadonly.
                services = await ProductServiceRepo.GetProductServices(false);
                servicesCombo = services.Select(t => new { ServiceName = t.ServiceCode + "-" + t.Name, ServiceCode = t.ServiceCode });

                // Two flags passed as the third argument of some state entries. For PAYMENT_ORDER
                // or PAYMENT_CUSTOM payments, paymentDetailsEditable is true only in the EXECUTED,
                // COMPLETE or ERRORS states. paymentStateDisabled is true in those same three
                // states for any type.
                bool paymentStateDisabled = false;
                bool paymentDetailsEditable = true;
                if (payment.PaymentType == PaymentType.PAYMENT_TYPE_PAYMENT_ORDER || payment.PaymentType == PaymentType.PAYMENT_TYPE_PAYMENT_CUSTOM)
                {
                    if (payment.PaymentState == PaymentState.STATE_EXECUTED || payment.PaymentState == PaymentState.STATE_COMPLETE ||  payment.PaymentState == PaymentState.STATE_ERRORS)
                    {
                        paymentDetailsEditable = true;
                    }
                    else
                    {
                        paymentDetailsEditable = false;
                    }
                }
                if (payment.PaymentState == PaymentState.STATE_EXECUTED || payment.PaymentState == PaymentState.STATE_COMPLETE || payment.PaymentState == PaymentState.STATE_ERRORS)
                {
                    paymentStateDisabled = true;
                }

                // State list. MINOR_ERROR and CREATED get paymentStateDisabled, DELETED gets
                // paymentDetailsEditable, and EXECUTED, COMPLETE and ERRORS always get true. For
                // example, a CREATED payment order passes false, false, false, true, true, true.
                // UpdatePaymentStateCombo later recomputes the DELETED entry.
                paymentStateCombo = new List<PaymentStateInfo>()
                {
                  new PaymentStateInfo(PaymentHelper.PaymentStateNames[PaymentState.STATE_MINOR_ERROR], PaymentState.STATE_MINOR_ERROR, paymentStateDisabled),
                  new PaymentStateInfo(PaymentHelper.PaymentStateNames[PaymentState.STATE_CREATED], PaymentState.STATE_CREATED, paymentStateDisabled),
                  new PaymentStateInfo(PaymentHelper.PaymentStateNames[PaymentState.STATE_DELETED], PaymentState.STATE_DELETED, paymentDetailsEditable),
                  new PaymentStateInfo(PaymentHelper.PaymentStateNames[PaymentState.STATE_EXECUTED], PaymentState.STATE_EXECUTED, true),
                  new PaymentStateInfo(PaymentHelper.PaymentStateNames[PaymentState.STATE_COMPLETE], PaymentState.STATE_COMPLETE, true),
                  new PaymentStateInfo(PaymentHelper.PaymentStateNames[PaymentState.STATE_ERRORS], PaymentState.STATE_ERRORS, true)
                };

                // Type list. Only DIGITAL_BANKING and BANK_TRANSFER get true, which matches the
                // two types that IsAllowedPaymentType rejects. UpdatePaymentTypeCombo toggles the
                // FORTHWITH entry later.
                paymentTypeCombo = new List<PaymentTypeInfo>()
                {
                   new PaymentTypeInfo(PaymentHelper.PaymentTypeNames[PaymentType.PAYMENT_TYPE_ECONOMIC_ORDER], PaymentType.PAYMENT_TYPE_ECONOMIC_ORDER, false),
                   new PaymentTypeInfo(PaymentHelper.PaymentTypeNames[PaymentType.PAYMENT_TYPE_FORTHWITH], PaymentType.PAYMENT_TYPE_FORTHWITH, false),
                   new PaymentTypeInfo(PaymentHelper.PaymentTypeNames[PaymentType.PAYMENT_TYPE_PAYMENT_ORDER], PaymentType.PAYMENT_TYPE_PAYMENT_ORDER, false),
                   new PaymentTypeInfo(PaymentHelper.PaymentTypeNames[PaymentType.PAYMENT_TYPE_PAYMENT_CUSTOM], PaymentType.PAYMENT_TYPE_PAYMENT_CUSTOM, false),
                   new PaymentTypeInfo(PaymentHelper.PaymentTypeNames[PaymentType.PAYMENT_TYPE_DIGITAL_BANKING], PaymentType.PAYMENT_TYPE_DIGITAL_BANKING, true),
                   new PaymentTypeInfo(PaymentHelper.PaymentTypeNames[PaymentType.PAYMENT_TYPE_BANK_TRANSFER], PaymentType.PAYMENT_TYPE_BANK_TRANSFER, true),
                };

                // Every category entry gets this same value. It is true when the payment already
                // has a category other than UNKNOWN, and false while the category is still
                // UNKNOWN.
                bool paymentCategoryEditable = false;
                if (payment.PaymentCategory != PaymentCategory.PAYMENT_CATEGORY_UNKNOWN)
                {
                    paymentCategoryEditable = true;
                }


                paymentCategoryCombo = new List<PaymentCategoryInfo>()
                {
                   new PaymentCategoryInfo(PaymentHelper.PaymentCategoryNames[PaymentCategory.PAYMENT_CATEGORY_UNKNOWN], PaymentCategory.PAYMENT_CATEGORY_UNKNOWN, paymentCategoryEditable),
                   new PaymentCategoryInfo(PaymentHelper.PaymentCategoryNames[PaymentCategory.PAYMENT_CATEGORY_ECO61], PaymentCategory.PAYMENT_CATEGORY_ECO61, paymentCategoryEditable),
                   new PaymentCategoryInfo(PaymentHelper.PaymentCategoryNames[PaymentCategory.PAYMENT_CATEGORY_ECO74], PaymentCategory.PAYMENT_CATEGORY_ECO74, paymentCategoryEditable),
                   new PaymentCategoryInfo(PaymentHelper.PaymentCategoryNames[PaymentCategory.PAYMENT_CATEGORY_MULTIYEARSCHEMES], PaymentCategory.PAYMENT_CATEGORY_MULTIYEARSCHEMES, paymentCategoryEditable),
                   new PaymentCategoryInfo(PaymentHelper.PaymentCategoryNames[PaymentCategory.PAYMENT_CATEGORY_OTHER], PaymentCategory.PAYMENT_CATEGORY_OTHER, paymentCategoryEditable)

                };

                // Every service entry starts with false. UpdateServiceCombo, called just below,
                // flags the services already used on this payment's lines.
                paymentServicesCombo = new List<PaymentServiceInfo>();
                foreach (ProductServiceDto service in services)
                {
                    paymentServicesCombo.Add(new PaymentServiceInfo(service.ServiceCode + "-" + service.Name, service.ServiceCode, false));

                }

                // These steps need the lists built above. ValidateSelections runs with interactive
                // false, so loading never opens a dialog or navigates away, even when a VELVEREN23
                // or ECO74 line has no offer.
                await ValidateSelections(false);
                UpdatePaymentTypeCombo();
                UpdateServiceCombo();
                UpdatePaymentStateCombo();


            }
            catch (Exception ex)
            {
                // One catch covers the whole load. A failure anywhere, such as a non-numeric Id or
                // a failed fetch, logs the message and shows a single generic error notification.
                // Fields assigned before the failure keep their values.
                Console.WriteLine("Error " + ex.Message);
                NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Αδυναμία εμφάνισης Πληρωμής" });
            }

        }

        protected async Task Grid0LoadData(LoadDataArgs args)
        {

        }

        protected async Task Grid1LoadData(LoadDataArgs args)
        {

        }

        /// <summary>
        /// Opens a payment's edit page, but only when AllowEdit allows it for the current user.
        /// Otherwise the click does nothing.
        /// </summary>
        protected async Task EditRow(PaymentDto args)
        {
            if(AllowEdit(args))
            {
                NavigationManager.NavigateTo("/payment-edit/" + args.Id.ToString(), false, false);
            }
            
        }

        /// <summary>
        /// Re-reads the payment from the repository before navigating. The route uses the Id
        /// returned by that fetch, not the one from the clicked row. Users who are not signed in
        /// are left where they are.
        /// </summary>
        protected async Task GridEditRowClick(PaymentDto payment)
        {
            if (await AuthHelper.IsAuthenticated(AuthState))
            {
                PaymentDto refetchPayment = await PaymentRepo.GetPayment(payment.Id);

                NavigationManager.NavigateTo("/payment-edit/" + refetchPayment.Id.ToString(), false, false);
            }
        }

        /// <summary>
        /// Decides by OrganizationId. For 0, only admins pass. For any other value, admins,
        /// KYDAdmins and the payment's own user pass. A non-admin with OrganizationId 0 gets false
        /// even when they own the payment.
        /// </summary>
        protected bool AllowEdit(PaymentDto payment)
        {
            // Admin can view only payments where OrganizationId=0
            if (payment.OrganizationId == 0 && UserIsAdmin)
            {
                return true;
            }
            // Owner or admins can view payments of an organization
            else if (payment.OrganizationId != 0)
            {
                if (UserIsAdmin || UserIsKYDAdmin || payment.UserId == AuthenticationService.AuthUser.Id)
                {
                    return true;
                }
            }

            // Reached for OrganizationId 0 without admin rights, and for organisation payments
            // where the user has neither role and is not the owner.
            return false;

        }

        /// <summary>
        /// Maps a state code to its display name. Codes outside STATE_CREATED to STATE_DELETED,
        /// both ends included, return an empty string instead of indexing PaymentStateNames.
        /// </summary>
        public string GetPaymentState(short paymentState)
        {
            if (paymentState < PaymentState.STATE_CREATED || paymentState > PaymentState.STATE_DELETED)
            {
                return "";
            }
            else
            {
                return PaymentHelper.PaymentStateNames[paymentState];
            }
        }

        /// <summary>
        /// Same bounded lookup as GetPaymentState, for log action codes. Values from
        /// PAYMENT_ACTION_CREATED to PAYMENT_ACTION_CANCELLED_BANK_BY_PCG return a name, and any
        /// other value returns an empty string.
        /// </summary>
        public string GetPaymentLogsAction(short paymentAction)
        {
            if (paymentAction < PaymentActions.PAYMENT_ACTION_CREATED || paymentAction > PaymentActions.PAYMENT_ACTION_CANCELLED_BANK_BY_PCG)
            {
                return "";
            }
            else
            {
                return PaymentHelper.PaymentActionNames[paymentAction];
            }
        }

        /// <summary>
        /// Bounded lookup of a payment type name. The range runs from PAYMENT_TYPE_ECONOMIC_ORDER
        /// to PAYMENT_TYPE_BANK_TRANSFER, and values outside it give an empty string.
        /// </summary>
        public string GetPaymentName(short paymentType)
        {
            if (paymentType < PaymentType.PAYMENT_TYPE_ECONOMIC_ORDER || paymentType > PaymentType.PAYMENT_TYPE_BANK_TRANSFER)
            {
                return "";
            }
            else
            {
                return PaymentHelper.PaymentTypeNames[paymentType];
            }
        }

        /// <summary>
        /// Sets isIbanValid from a pattern check on payment.Iban. Nothing is awaited, so it
        /// finishes at once. A null Iban makes Regex.IsMatch throw, and the catch blocks of
        /// FormSubmit and ValidateForm handle that.
        /// </summary>
        public async Task checkIban()
        {
            // The pattern is "GR", two digits, "017", then 19 digits, 26 characters in all, for
            // example GR12 017 followed by 19 digits. It has no anchors, so IsMatch also succeeds
            // when this sequence appears inside a longer string.
            Regex regex = new Regex("GR\\d{2}017\\d{19}");
            if (regex.IsMatch(payment.Iban))
            {
                isIbanValid = true;
            }
            else
            {
                isIbanValid = false;
            }
        }

        /// <summary>
        /// Creates a follow-up payment for the unpaid remainder of this one. It refuses when a
        /// child payment already exists, asks for confirmation, copies the holder fields and saves
        /// the copy as a new CREATED payment linked to this one. It returns to the list on success,
        /// and shows the server's reason phrase otherwise.
        /// </summary>
        public async Task CreateNewPayment()
        {
            // Allows at most one child per payment. IsPaymentClonable also hides the button once a
            // child exists, so this check guards calls that come in some other way.
            if (payment.ChildPayments.Count() >= 1)
            {
                await DialogService.Alert("Η πληρωμή δεν μπορεί να δημιουργηθεί. Έχει ήδη δημιουργηθεί νέα πληρωμή με το υπόλοιπο οφειλής της τρέχουσας πληρωμής.", "Προσοχή!", new AlertOptions() { OkButtonText = "OK" });
                return;
            }

            bool? confirm = await DialogService.Confirm("Θέλετε να δημιουργήσετε νέα πληρωμή με το υπόλοιπο οφειλής της τρέχουσας πληρωμής;", "Προσοχή", new ConfirmOptions() { CancelButtonText = "'Ακυρο", OkButtonText = "Εντάξει" });
            if (confirm == true)
            {
                HttpResponseMessage httpResponseMessage = null;
                // The copy takes the holder data, IBAN, type and category. It gets no Id, no logs,
                // no HTML and no lines, apart from the single line added below.
                PaymentDto clonedPayment = new PaymentDto();
                clonedPayment.Tax_number = payment.Tax_number;

                clonedPayment.Tax_office = payment.Tax_office;
                clonedPayment.Last_name = payment.Last_name;
                clonedPayment.First_name = payment.First_name;
                clonedPayment.Father_name = payment.Father_name;
                clonedPayment.Identity_number = payment.Identity_number;
                clonedPayment.Name = payment.Name;
                clonedPayment.Iban = payment.Iban;
                clonedPayment.MobilePhone = payment.MobilePhone;
                clonedPayment.PaymentType = payment.PaymentType;
                clonedPayment.PaymentCategory = payment.PaymentCategory;
                // Amount and Remainder both come from the parent's Remainder. For example, a
                // parent with Amount 500 and Remainder 120 gives a child with Amount 120 and
                // Remainder 120.
                clonedPayment.Amount = payment.Remainder;
                clonedPayment.Remainder = payment.Remainder;
                clonedPayment.PaymentState = PaymentState.STATE_CREATED;
                // Links the child to its parent. A payment with a non-zero Parent_Payment is
                // always shown read-only by IsPaymentReadonly.
                clonedPayment.Parent_Payment = payment.Id;

                // The remainder is booked as a single VELVEREN23 line whatever services the parent had,
                // so the line sum equals the clone's Amount.
                PaymentLineDto paymentLine = new PaymentLineDto();
                paymentLine.ServiceCode = PaymentHelper.PaymentCode_VELVEREN23;
                paymentLine.Amount = clonedPayment.Amount;
                clonedPayment.PaymentDetails.Items.Add(paymentLine);

                // The clone is only sent. This page's own payment object is not changed.
                httpResponseMessage = await PaymentRepo.CreatePayment(clonedPayment);
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    NavigationManager.NavigateTo("/payments", false, false);
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = "Error", Detail = httpResponseMessage.ReasonPhrase });
                }
            }

        }

        /// <summary>
        /// True only for a COMPLETE payment that has no child payments yet. It drives whether the
        /// "create payment with the remainder" button is visible.
        /// </summary>
        public bool IsPaymentClonable()
        {
            if (payment.PaymentState == PaymentState.STATE_COMPLETE && payment.ChildPayments.Count() <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports the child-payment list as empty only when it is null. An empty but non-null list
        /// counts as not empty.
        /// </summary>
        public bool isGridEmpty()
        {
            if (payment.ChildPayments != null)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Saves the form. With the submit button disabled, it checks the IBAN for payment order
        /// and custom types, counts existing payments with the same tax number and requires a
        /// category. It then creates or updates and goes back to the list on success. Exceptions
        /// show the error alert, and the button is enabled again in finally.
        /// </summary>
        protected async Task FormSubmit()
        {
            try
            {
                // Disabling the button blocks a second submit while the awaits below are still
                // running.
                if (submitButton != null)
                {
                    submitButton.Disabled = true;
                }
                
                int paymentId = int.Parse(Id);
                HttpResponseMessage httpResponseMessage = null;

                // The IBAN rule applies only to PAYMENT_ORDER and PAYMENT_CUSTOM types, and is
                // skipped in the MINOR_ERROR state. When it fails, the alert is the only outcome
                // and nothing is saved.
                await checkIban();
                if (isIbanValid == false && payment.PaymentState != PaymentState.STATE_MINOR_ERROR && (payment.PaymentType == PaymentType.PAYMENT_TYPE_PAYMENT_ORDER || payment.PaymentType == PaymentType.PAYMENT_TYPE_PAYMENT_CUSTOM))
                {
                    await DialogService.Alert("Το IBAN δεν ανήκει στην τράπεζα Πειραιώς.", "Λάθος", new AlertOptions() { OkButtonText = "OK" });


                }
                else
                {
                    // Fetches the first page, at most 50 rows, of this organisation's payments
                    // with the same tax number. totalCount is the Count of that result, or 0 when
                    // the call returns null. The confirmation dialog shows that number.
                    var paymentsCount = await PaymentRepo.GetPayments(payment.OrganizationId, payment.Tax_number, "", "", null, null, null, null, null, 1, 50);
                    int totalCount = paymentsCount?.Count ?? 0;
                    // A missing category blocks both creating and updating. It is checked after
                    // the duplicate lookup, so that request is always made.
                    if (payment.PaymentCategory == PaymentCategory.PAYMENT_CATEGORY_UNKNOWN)
                    {
                        await DialogService.Alert("Δεν έχετε επιλέξει Κατηγορία Πληρωμής.", "Λάθος!", new AlertOptions() { OkButtonText = "OK" });
                    }
                    else if (paymentId == 0)
                    {
                        // With no existing payment for the tax number, the new one is created at
                        // once. Remainder is first reset to the full Amount.
                        if (totalCount == 0)
                        {
                            Console.WriteLine("Payment with tax number " + payment.Tax_number + " does not exist.");
                            payment.Remainder = payment.Amount;
                            httpResponseMessage = await PaymentRepo.CreatePayment(payment);


                        }
                        else
                        {
                            Console.WriteLine("Payment with tax number " + payment.Tax_number + " already exists.");
                            // A duplicate tax number only warns. If the user cancels,
                            // httpResponseMessage stays null and nothing is reported below.
                            bool? confirm = await DialogService.Confirm($"Υπάρχουν ήδη ({totalCount}) πληρωμές με αυτό το ΑΦΜ. Είστε σίγουρος ότι θέλετε να δημιουργήσετε επιπλέον πληρωμή; ", "Προσοχή", new ConfirmOptions() { CancelButtonText = "'Ακυρο", OkButtonText = "Εντάξει" });
                            if (confirm == true)
                            {
                                payment.Remainder = payment.Amount;
                                httpResponseMessage = await PaymentRepo.CreatePayment(payment);

                            }
                        }
                    }
                    else
                    {
                        // Updating also resets Remainder to Amount, so any partly paid balance
                        // held on the client is replaced by the full amount on every save.
                        payment.Remainder = payment.Amount;
                        httpResponseMessage = await PaymentRepo.UpdatePayment(payment);

                    }

                    // The response is null when the user cancelled the duplicate prompt or the
                    // category check failed. In that case the page stays as it is without a
                    // notification.
                    if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                    {
                        NavigationManager.NavigateTo("/payments", false, false);

                    }
                    else if (httpResponseMessage != null)
                    {
                        NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = "Error", Detail = httpResponseMessage.ReasonPhrase });
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception during saving, including a failed IBAN match on a null value, only
                // switches on the red alert. The message is not logged.
                errorVisible = true;
            }
            finally
            {
                // Runs on every path, including early alerts, so the save button always becomes
                // usable again.
                if (submitButton != null)
                {
                    submitButton.Disabled = false;
                }
            }
        }


        /// <summary>
        /// Enables every service entry, then disables each one whose ServiceCode is used by a line.
        /// A line with an empty or unknown code matches no entry. This must run after any change to
        /// the lines for the dropdowns to reflect them, which is why Recalc calls it.
        /// </summary>
        private void UpdateServiceCombo()
        {
            foreach (PaymentServiceInfo serviceInfo in paymentServicesCombo)
            {
                serviceInfo.Disabled = false;
            }

            // With lines DIASRF and PAG, those two entries end up disabled and all others enabled.
            foreach (var line in payment.PaymentDetails.Items)
            {
                PaymentServiceInfo service = paymentServicesCombo.Where(t => t.ServiceCode == line.ServiceCode).FirstOrDefault();
                if (service != null)
                {
                    service.Disabled = true;
                }
            }
        }

        /// <summary>
        /// Appends a blank line with no service and no amount. Totals are not recomputed until a
        /// service or amount change calls Recalc.
        /// </summary>
        protected async Task AddButtonClick()
        {

            payment.PaymentDetails.Items.Add(new PaymentLineDto());

        }

        /// <summary>
        /// Removes the given line, matched by reference with ==, then validates the remaining lines
        /// interactively and recomputes the totals.
        /// </summary>
        protected async Task GridDeleteButtonClick(MouseEventArgs args, PaymentLineDto paymentItem)
        {
            foreach (var item in payment.PaymentDetails.Items)
            {
                if (item == paymentItem)
                {
                    payment.PaymentDetails.Items.Remove(paymentItem);
                    await ValidateSelections(true);
                    await Recalc();
                    // Returning right after Remove stops the foreach from continuing over the
                    // collection that was just changed.
                    return;
                }
            }
        }

        /// <summary>
        /// Leaves for the payment list. Unsaved changes on this payment object are dropped.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            NavigationManager.NavigateTo("/payments", false, false);
        }

        /// <summary>
        /// The decimal argument is ignored. The new value has already reached the line through the
        /// numeric box's ValueChanged binding, and Recalc reads it from there.
        /// </summary>
        protected async Task AmountChange(decimal args)
        {

            await Recalc();




        }

        /// <summary>
        /// Prices the line whose service was just chosen. It zeroes the amount, validates the lines
        /// interactively, then picks a price that depends on the service code, writes it to the
        /// line and recomputes the totals.
        /// </summary>
        protected async Task ServiceCodeChange(object obj, PaymentLineDto paymentLineDto)
        {
            // Zeroing first means that a code with no price rule, such as PAG, or a missing offer,
            // leaves the line at 0 instead of keeping the old service's price.
            paymentLineDto.Amount = 0.0M;
            // Interactive here. For a VELVEREN23 or ECO74 line without an offer, the user is asked
            // whether to go to /applications/.
            await ValidateSelections(true);
            decimal price = 0.0m;
            ProductServiceDto productService = services.Where(s => s.ServiceCode == paymentLineDto.ServiceCode).First();

            if (productService != null)
            {
                // DIASRF takes the list price. PAG is left at 0 here, because Recalc sets the PAG
                // line to a percentage of the other lines.
                if (productService.ServiceCode == PaymentHelper.PaymentCode_DIASRF)
                {
                    price = productService.Price;

                }
                else if (productService.ServiceCode == PaymentHelper.PaymentCode_PAG)
                {
                }
                else if (productService.ServiceCode == PaymentHelper.PaymentCode_VELVEREN23)
                {

                    // VELVEREN23 is priced from the holder's latest offer. Without an offer it stays 0.
                    if (lastOffer != null)
                    {
                        price = lastOffer.Amount;
                    }
                }
                else if (productService.ServiceCode == PaymentHelper.PaymentCode_ECO61)
                {
                    // ECO61 needs an offer. Without one the price stays 0.
                    if (lastOffer != null)
                    {
                        decimal minECO61 = 0.0M;
                        decimal maxECO61 = 0.0M;
                        string setting;
                        // Each bound stays 0 when its config key is missing. decimal.TryParse also
                        // writes 0 when the text does not parse.
                        if (velverenUniverseStore.Config.Config.TryGetValue(ConfigDto.config_ECO61_min, out setting))
                        {
                            decimal.TryParse(setting, out minECO61);

                        }
                        if (velverenUniverseStore.Config.Config.TryGetValue(ConfigDto.config_ECO61_max, out setting))
                        {
                            decimal.TryParse(setting, out maxECO61);

                        }

                        // The price is the offer's total cultivation area times the service price
                        // per unit. A missing ApplicationSummary counts as area 0.
                        decimal eco61 = (lastOffer.ApplicationSummary?.FieldsTotalCultivationArea ?? 0.0M) * productService.Price;
                        // Clamps to the min and max bounds. For example, area 12.5 at price 4
                        // gives 50, which becomes 40 with min 30 and max 40. With both bounds
                        // missing, 50 is not below 0 but is above 0, so the result is 0.
                        if (eco61 < minECO61)
                        {
                            eco61 = minECO61;
                        }
                        if (eco61 > maxECO61)
                        {
                            eco61 = maxECO61;
                        }

                        price = eco61;
                    }

                }
                else if (productService.ServiceCode == PaymentHelper.PaymentCode_ECO74)
                {
                    if (lastOffer != null)
                    {
                        decimal minECO74 = 0.0M;
                        decimal maxECO74 = 0.0M;
                        string setting;
                        if (velverenUniverseStore.Config.Config.TryGetValue(ConfigDto.config_ECO74_min, out setting))
                        {
                            decimal.TryParse(setting, out minECO74);

                        }
                        if (velverenUniverseStore.Config.Config.TryGetValue(ConfigDto.config_ECO74_max, out setting))
                        {
                            decimal.TryParse(setting, out maxECO74);

                        }

                        decimal eco74 = 0.0M * productService.Price;
                        if (eco74 < minECO74)
                        {
                            eco74 = minECO74;
                        }
                        if (eco74 > maxECO74)
                        {
                            eco74 = maxECO74;
                        }

                        price = eco74;

                    }
                }
                else
                {

                    // Any other service code uses the list price unchanged.
                    price = productService.Price;
                }
                // Written only when a product service was found.
                paymentLineDto.Amount = price;
            }

            // Recomputes the totals and refreshes every combo's flags so the new service code is
            // disabled on the other lines.
            await Recalc();


        }

        /// <summary>
        /// A state change can change the DELETED entry of the state list and the FORTHWITH entry of
        /// the type list, so both are refreshed.
        /// </summary>
        protected async Task PaymentStateChange(object obj)
        {
            UpdatePaymentStateCombo();
            UpdatePaymentTypeCombo();
        }

        /// <summary>
        /// Refreshes only the type list. The category itself is checked in FormSubmit.
        /// </summary>
        protected async Task PaymentCategoryChange(object obj)
        {
            UpdatePaymentTypeCombo();
        }

        /// <summary>
        /// A type change updates the payment-order button and the two dependent lists. Exceptions
        /// are logged so that the dropdown event does not fail.
        /// </summary>
        protected async Task PaymentTypeChange(object obj)
        {
            try
            {
                UpdatePaymentTypeButton();
                UpdatePaymentStateCombo();
                UpdatePaymentTypeCombo();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Enables the payment-order button unless the type is DIGITAL_BANKING or BANK_TRANSFER.
        /// </summary>
        protected void UpdatePaymentTypeButton()
        {
            try
            {
                paymentButtonEnabled = IsAllowedPaymentType(payment.PaymentType);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs before a payment order is generated. The IBAN must pass for every type except
        /// FORTHWITH, the type must be allowed, and the lines must pass ValidateSelections. Each
        /// failure shows an alert and returns false, and an exception also returns false.
        /// </summary>
        protected async Task<bool> ValidateForm()
        {
            try
            {
                await checkIban();
                // An IBAN of another bank fails the validation, as do the type check and the
                // selection check.
                if (isIbanValid == false && payment.PaymentType != PaymentType.PAYMENT_TYPE_FORTHWITH)
                {
                    await DialogService.Alert("Το IBAN δεν ανήκει στην τράπεζα Πειραιώς.", "Μη αποδεκτός συνδιασμός", null);

                    return false;

                }

                // Reached only when the IBAN passed, or when the type is FORTHWITH.
                if (IsAllowedPaymentType(payment.PaymentType) == false)
                {
                    await DialogService.Alert("Έχετε διαλέξει μη αποδεκτό τρόπο πληρωμής για τις διαλεγμένες υπηρεσίες. Μή αποδεκτός συνδιασμός.", "Μη αποδεκτός συνδιασμός", null);

                    return false;
                }
                // Interactive, so missing offers can prompt here too. The result is false only if
                // looping over the lines threw.
                return await ValidateSelections(true);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Rejects DIGITAL_BANKING and BANK_TRANSFER and allows every other code, including values
        /// outside the known range.
        /// </summary>
        protected bool IsAllowedPaymentType(short paymentType)
        {

            if (paymentType == PaymentType.PAYMENT_TYPE_DIGITAL_BANKING)
            {
                return false;
            }
            if (paymentType == PaymentType.PAYMENT_TYPE_BANK_TRANSFER)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sorts the lines into normal products and eco schemes. When interactive is true, it
        /// offers to go to /applications/ for VELVEREN23 and ECO74 lines that have no offer. A
        /// missing offer does not make the selection invalid, so the result is false only when an
        /// exception occurs.
        /// </summary>
        private async Task<bool> ValidateSelections(bool interactive = true)
        {
            // Resetting both flags first means they describe only the current lines, even after
            // lines have been removed.
            hasNormalProduct = false;
            hasEcoScheme = false;
            try
            {
                foreach (var line in payment.PaymentDetails.Items)
                {
                    // Null lines are skipped. They affect neither flag.
                    if (line is null)
                    {
                        continue;
                    }
                    else if (line.ServiceCode == PaymentHelper.PaymentCode_DIASRF)
                    {
                        hasNormalProduct = true;
                    }
                    else if (line.ServiceCode == PaymentHelper.PaymentCode_PAG)
                    {
                        hasNormalProduct = true;
                    }
                    else if (line.ServiceCode == PaymentHelper.PaymentCode_VELVEREN23)
                    {
                        // Without an offer a VELVEREN23 line sets no flag. With interactive false
                        // it is passed over silently.
                        if (lastOffer == null)
                        {
                            if (interactive)
                            {
                                bool? confirm = await DialogService.Confirm("Δεν υπάρχει προσφορά ΕΑΕ23 για αυτό το ΑΦΜ. Θέλετε να δημιουργήσετε μία ;", "Επιβεβαίωση");
                                if (confirm == true)
                                {
                                    NavigationManager.NavigateTo("/applications/", false, false);
                                }
                            }
                        }
                        else
                        {
                            hasNormalProduct = true;
                        }
                    }
                    else if (line.ServiceCode == PaymentHelper.PaymentCode_ECO74)
                    {
                        if (lastOffer == null)
                        {
                            if (interactive)
                            {
                                bool? confirm = await DialogService.Confirm("Δεν υπάρχει προσφορά ΕCO74 για αυτό το ΑΦΜ. Θέλετε να δημιουργήσετε μία ;", "Επιβεβαίωση");
                                if (confirm == true)
                                {
                                    NavigationManager.NavigateTo("/applications/", false, false);
                                }
                            }
                        }
                        else
                        {
                            hasEcoScheme = true;
                        }
                    }
                    else
                    {
                        // Everything not matched above, including ECO61 and blank codes, counts as
                        // a normal product.
                        hasNormalProduct = true;
                    }



                }
                // Reached after the whole loop, whatever the prompts answered.
                isValidSelection = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error ValidateSelections:" + ex.ToString());
                isValidSelection = false;
            }
            return isValidSelection;

        }


        /// <summary>
        /// Rebuilds payment.Amount from the lines. It sums every non-PAG line, reads the PAG
        /// service price as a percentage, writes that share of the sum to the PAG line and adds it
        /// to the total. Remainder is then set equal to Amount. It also refreshes the service, type
        /// and state combos.
        /// </summary>
        private async Task Recalc()
        {
            decimal amount = 0.0M;
            bool fpaFound = false;
            decimal fpa = 0.0M;
            try
            {
                PaymentLineDto fpaLine = null;
                foreach (var line in payment.PaymentDetails.Items)
                {

                    // A PAG line is never added to the base sum. When several PAG lines exist,
                    // only the last one seen receives the computed amount.
                    if (line.ServiceCode == PaymentHelper.PaymentCode_PAG)
                    {
                        ProductServiceDto productService = services.Where(s => s.ServiceCode == PaymentHelper.PaymentCode_PAG).First();
                        if (productService != null)
                        {
                            fpa = productService.Price;
                            fpaFound = true;
                        }
                        fpaLine = line;
                    }
                    else
                    {
                        // Lines with no service code are still summed with their amounts.
                        amount += line.Amount;
                    }
                }
                if (fpaFound)
                {
                    // For example, lines of 100 and 50 with a PAG price of 24 give a PAG line of
                    // 150 × 0.24 = 36 and an Amount of 186.
                    var fpaAmount = amount * (fpa / 100.0M);
                    amount += fpaAmount;
                    if (fpaLine is not null)
                    {
                        fpaLine.Amount = fpaAmount;
                    }
                }

                // Placed after the totals so that the lists match the current lines.
                // UpdatePaymentStateCombo also asks for a re-render.
                UpdateServiceCombo();
                UpdatePaymentTypeCombo();
                UpdatePaymentStateCombo();


            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Recalc:" + ex.ToString());
            }
            // These assignments follow the catch. If a line throws, the sum so far is still
            // written to Amount and Remainder.
            payment.Amount = amount;
            payment.Remainder = payment.Amount;


        }


        /// <summary>
        /// Decides whether a line's amount box is read-only. A read-only payment always locks it.
        /// Otherwise it is locked only when the line's service exists and has AllowPriceChange
        /// false. Blank or unknown codes stay editable, and errors leave the box editable.
        /// </summary>
        protected bool GetServiceReadonly(PaymentLineDto paymentLineDto)
        {
            try
            {
                if (IsPaymentReadonly())
                {
                    return true;
                }
                // Only the first service with a matching code is consulted.
                if (String.IsNullOrEmpty(paymentLineDto.ServiceCode) == false)
                {
                    List<ProductServiceDto> productServices = services.Where(s => s.ServiceCode == paymentLineDto.ServiceCode).ToList();
                    if (productServices.Count > 0)
                    {
                        return (productServices[0].AllowPriceChange == false);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error GetServiceReadonly:" + ex.ToString());
            }

            return false;


        }


        /// <summary>
        /// Runs when the tax-number box changes. Input of five or more characters triggers an offer
        /// lookup. When an offer is found, the holder fields and lines are copied from it, the
        /// fields are locked and the lines are validated and recomputed. When none is found the
        /// fields are unlocked. Shorter input leaves the form as it is.
        /// </summary>
        protected async Task AfmChange(string args)
        {
            try
            {
                if (args.Length > 4) // I don't have to make unnecessary calls.
                {
                    // get the last AEA23 proposal for this AFM and set it the fields
                    lastOffer = await GetOfferForAfm(args);
                    if (lastOffer != null)
                    {
                        payment.Tax_number = lastOffer.Tax_number;
                        payment.Tax_office = lastOffer.ApplicationSummary?.Tax_office ?? 0;
                        payment.Identity_number = lastOffer.Identity_number;
                        payment.Father_name = lastOffer.Father_name;
                        payment.First_name = lastOffer.First_name;
                        payment.Last_name = lastOffer.Last_name;
                        payment.Name = lastOffer.Name;
                        payment.Iban = lastOffer.ApplicationSummary?.Iban ?? "";
                        payment.MobilePhone = lastOffer.ApplicationSummary?.MobilePhone ?? "";
                        // The offer's details replace the payment's lines completely, or become an
                        // empty details object when the offer has none.
                        payment.PaymentDetails = (lastOffer.OfferDetails == null) ? new PaymentDetailsDto() : lastOffer.OfferDetails;

                        // The lock is set before validation so that the text rows render read-only
                        // together with the new values.
                        fieldsReadonly = true;
                        await ValidateSelections(true);
                        await Recalc();
                    }
                    else
                    {
                        // Unlocks the rows but keeps any values copied from an earlier offer.
                        fieldsReadonly = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error AfmChange:" + ex.ToString());
            }


        }


        /// <summary>
        /// Returns the full offer for the first result of the first page, at most 50 rows, of
        /// offers with this tax number. It returns null when the page is null. Any exception in the
        /// lookup is logged and also ends in null.
        /// </summary>
        protected async Task<OfferDto> GetOfferForAfm(string afm)
        {
            try
            {
                // Only admins search deleted offers as well.
                bool withDeleted = UserIsAdmin;
                OfferPagingDto offersForAfm = await OfferRepo.GetOffers(withDeleted, afm, "", "", 1, 50);
                if (offersForAfm != null)
                {
                    // The paged result serves only to find the Id. A second call fetches the full
                    // offer that the pricing and copying code reads.
                    return await OfferRepo.GetOffer(offersForAfm.Results[0].Id);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error GetOfferForAfm:" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// A payment is read-only when it was cloned from a parent. Otherwise it is read-only in
        /// every state except CREATED, MINOR_ERROR and DELETED.
        /// </summary>
        protected bool IsPaymentReadonly()
        {
            // If payment is clone, it is readonly
            if (payment.Parent_Payment != 0)
            {
                return true;
            }
            // If payment is new it is editable.
            // Editable also if payment is executed / error / completed (for banks or direct transfers)
            if (payment.PaymentState == PaymentState.STATE_CREATED
                || payment.PaymentState == PaymentState.STATE_MINOR_ERROR
                || payment.PaymentState == PaymentState.STATE_DELETED
                )

            {
                // For example, a CREATED payment without a parent returns false here, while an
                // EXECUTED one falls through to true.
                return false;
            }

            return true;

        }

        /// <summary>
        /// Uses the same state rule as IsPaymentReadonly but does not check Parent_Payment. A
        /// cloned payment in CREATED state can therefore still be saved even though its fields are
        /// read-only.
        /// </summary>
        protected bool IsButtonSubmitDisabled()
        {
            // If payment is new it is editable.
            // Editable also if payment is executed / error / completed (for banks or direct transfers)
            if (payment.PaymentState == PaymentState.STATE_CREATED
                || payment.PaymentState == PaymentState.STATE_MINOR_ERROR
                || payment.PaymentState == PaymentState.STATE_DELETED
                )

            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Shows or hides the add-line and delete-line buttons.
        /// </summary>
        protected bool IsPaymentWritable()
        {
            // If payment is new it is editable.
            // Editable also if payment is executed / error / completed (for banks or direct transfers)
            return !IsPaymentReadonly();


        }

        /// <summary>
        /// Recomputes only the DELETED entry's Disabled flag. It is disabled in EXECUTED, COMPLETE
        /// and ERRORS, and for any type other than PAYMENT_CUSTOM or PAYMENT_ORDER. For example, a
        /// CREATED payment order enables it and a CREATED forthwith payment disables it. Errors,
        /// such as the list not being built yet, are logged.
        /// </summary>
        protected void UpdatePaymentStateCombo()
        {
            try
            {
                // The entry is looked up in the existing list, so the change shows without
                // rebuilding the dropdown data.
                PaymentStateInfo paymentStateInfo = paymentStateCombo.FirstOrDefault(t => t.PaymentState == PaymentState.STATE_DELETED);
                if (payment.PaymentState == PaymentState.STATE_EXECUTED
                    || payment.PaymentState == PaymentState.STATE_COMPLETE
                    || payment.PaymentState == PaymentState.STATE_ERRORS
                    )
                {
                    paymentStateInfo.Disabled = true;

                }
                else if (payment.PaymentType != PaymentType.PAYMENT_TYPE_PAYMENT_CUSTOM && payment.PaymentType != PaymentType.PAYMENT_TYPE_PAYMENT_ORDER)
                {

                    paymentStateInfo.Disabled = true;
                }
                else
                {
                    paymentStateInfo.Disabled = false;
                }

                // Requests a re-render so the changed flag shows. It runs after every call,
                // including those from OnInitializedAsync and Recalc.
                StateHasChanged();


            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in UpdatePaymentStateCombo: " + ex.Message);
            }
        }

        /// <summary>
        /// The FORTHWITH entry is disabled only while the state is DELETED, and enabled in every
        /// other state. A missing entry is ignored. There is no catch here, so a null list would
        /// throw to the caller.
        /// </summary>
        protected void UpdatePaymentTypeCombo()
        {

            PaymentTypeInfo paymentTypeInfo = paymentTypeCombo.FirstOrDefault(t => t.PaymentType == PaymentType.PAYMENT_TYPE_FORTHWITH);
            if (payment.PaymentState == PaymentState.STATE_DELETED && paymentTypeInfo != null)
            {
                paymentTypeInfo.Disabled = true;
            }
            else if (paymentTypeInfo != null)
            {
                paymentTypeInfo.Disabled = false;
            }



        }

        /// <summary>
        /// Asks the repository to produce the payment-order HTML for the current payment object. On
        /// failure it logs, notifies and returns an empty string, which PrintOrderButtonClick
        /// treats as nothing to show.
        /// </summary>
        protected async Task<string> ViewPaymentOrder()
        {
            try
            {
                return await PaymentRepo.CalculateHtml(payment);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error ViewPaymentOrder:" + ex.ToString());
                NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Προέκυψε Λάθος στη Δημιουργία της Εντολής" });
                return "";
            }

        }

        /// <summary>
        /// Builds the markup by hand: a style block, the page title, the save-error alert and a
        /// template form whose content comes from five helper methods. Sequence numbers must stay
        /// the same for each call site between renders so that Blazor's diff can match the frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // These CSS rules spread the form rows, widen popups, stop the buttons from
            // upper-casing their text and remove the data-list item padding.
            builder.AddMarkupContent(0, "<style>\r\n    form .row {\r\n        margin-bottom: 16px;\r\n    }\r\n\r\n    form .popup {\r\n        width: 70%;\r\n    }\r\n\r\n    .rz-button {\r\n        text-transform: none;\r\n    }\r\n\r\n    :root {\r\n        --rz-datalist-item-padding: 0rem;\r\n    }\r\n</style>");
            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(3, pageTitle)));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-40");

            builder.OpenComponent<RadzenAlert>(6);
            builder.AddAttribute(7, "Shade", Shade.Lighter);
            builder.AddAttribute(8, "Variant", Variant.Flat);
            builder.AddAttribute(9, "Size", AlertSize.Small);
            builder.AddAttribute(10, "AlertStyle", AlertStyle.Danger);
            // Bound to errorVisible, which only FormSubmit's catch sets.
            builder.AddAttribute(11, "Visible", errorVisible);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(alert => alert.AddMarkupContent(13, "Αδυναμία αποθήκευσης εγγραφής")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenTemplateForm<PaymentDto>>(14);
            builder.AddAttribute(15, "Data", payment);
            // Hides the form while payment is null, for example before loading has assigned it.
            builder.AddAttribute(16, "Visible", payment != null);
            // The form's Submit event runs FormSubmit. The save button in BuildFormButtons is
            // ButtonType.Submit, so it goes through this path.
            builder.AddAttribute(17, "Submit", EventCallback.Factory.Create<PaymentDto>(this, FormSubmit));
            // The fieldsets are rendered in this order. Each helper uses its own range of sequence
            // numbers inside the form's content.
            builder.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                BuildDetailsFieldset(form);
                BuildServicesFieldset(form);
                BuildPaymentFieldset(form);
                BuildInfoFieldset(form);
                BuildFormButtons(form);
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Holder-details fieldset. The tax-number box is built inline because it needs extra
        /// handling, and the other holder fields come from BuildTextRow.
        /// </summary>
        private void BuildDetailsFieldset(RenderTreeBuilder form)
        {
            form.OpenComponent<RadzenFieldset>(20);
            form.AddAttribute(21, "Text", "Στοιχεία Πληρωμής");
            form.AddAttribute(22, "ChildContent", (RenderFragment)(details =>
            {
                details.OpenElement(23, "div");
                details.AddAttribute(24, "class", "row");
                details.OpenElement(25, "div");
                details.AddAttribute(26, "class", "col-md-2");
                details.OpenComponent<RadzenLabel>(27);
                details.AddAttribute(28, "Text", "Α.Φ.Μ.");
                details.AddAttribute(29, "Component", "AFM");
                details.AddAttribute(30, "style", "width: 100%");
                details.CloseComponent();
                details.CloseElement();
                details.OpenElement(31, "div");
                details.AddAttribute(32, "class", "col-md-3");
                details.OpenComponent<RadzenTextBox>(33);
                details.AddAttribute(34, "style", "display: block; width: 100%");
                details.AddAttribute(35, "Name", "TaxNumber");
                // Besides the two-way binding, Change runs AfmChange, which can fill every other
                // holder field from an offer.
                details.AddAttribute(36, "Change", EventCallback.Factory.Create<string>(this, AfmChange));
                // Unlike the other holder rows, which follow fieldsReadonly, the tax number is
                // locked by the payment-level rule in IsPaymentReadonly.
                details.AddAttribute(37, "ReadOnly", IsPaymentReadonly());
                details.AddAttribute(38, "Value", payment.Tax_number);
                details.AddAttribute(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => payment.Tax_number = value));
                details.AddAttribute(40, "ValueExpression", (Expression<Func<string>>)(() => payment.Tax_number));
                details.CloseComponent();
                // A required validator on the TaxNumber component. An empty tax number stops the
                // form from submitting.
                details.OpenComponent<RadzenRequiredValidator>(41);
                details.AddAttribute(42, "Component", "TaxNumber");
                details.AddAttribute(43, "Text", "το ΑΦΜ χρειάζεται");
                details.CloseComponent();
                details.CloseElement();
                details.CloseElement();

                // Each row gets its own outer sequence number. BuildTextRow wraps its frames in a
                // region, so its inner numbers can restart at 0.
                BuildTextRow(details, 44, "Όνομα", "FirstName", payment.First_name, value => payment.First_name = value, () => payment.First_name);
                BuildTextRow(details, 45, "Επώνυμο", "LastName", payment.Last_name, value => payment.Last_name = value, () => payment.Last_name);
                BuildTextRow(details, 46, "Πατρώνυμο", "LastName", payment.Father_name, value => payment.Father_name = value, () => payment.Father_name);
                BuildTextRow(details, 47, "Επωνυμία", "Name", payment.Name, value => payment.Name = value, () => payment.Name);
                BuildTextRow(details, 48, "Α.Δ.Τ.", "Identity_number", payment.Identity_number, value => payment.Identity_number = value, () => payment.Identity_number);
                BuildTextRow(details, 49, "Τηλέφωνο", "MobilePhone", payment.MobilePhone, value => payment.MobilePhone = value, () => payment.MobilePhone);
                BuildTextRow(details, 50, "IBAN", "Iban", payment.Iban, value => payment.Iban = value, () => payment.Iban);
            }));
            form.CloseComponent();
        }

        /// <summary>
        /// Renders one label and text box row bound to a string property through the passed setter
        /// and expression. All rows built here share the fieldsReadonly lock.
        /// </summary>
        private void BuildTextRow(RenderTreeBuilder builder, int sequence, string label, string name, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            // OpenRegion gives the row its own sequence-number space. The same helper can then run
            // several times in one builder without clashing numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-2");
            builder.OpenComponent<RadzenLabel>(4);
            builder.AddAttribute(5, "Text", label);
            builder.AddAttribute(6, "Component", name);
            builder.AddAttribute(7, "style", "width: 100%");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-md-3");
            builder.OpenComponent<RadzenTextBox>(10);
            builder.AddAttribute(11, "style", "display: block; width: 100%");
            builder.AddAttribute(12, "Name", name);
            // Read at render time, so a change to fieldsReadonly shows on the next render.
            builder.AddAttribute(13, "ReadOnly", fieldsReadonly);
            builder.AddAttribute(14, "Value", value);
            builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(16, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Service-lines fieldset. It has a header with an add button, and a data list of lines
        /// where each line has a service dropdown, an amount box and a delete button.
        /// </summary>
        private void BuildServicesFieldset(RenderTreeBuilder form)
        {
            form.OpenComponent<RadzenFieldset>(60);
            form.AddAttribute(61, "Text", "Υπηρεσίες");
            form.AddAttribute(62, "ChildContent", (RenderFragment)(fieldset =>
            {
                fieldset.OpenElement(63, "div");
                fieldset.AddAttribute(64, "class", "row");
                fieldset.OpenElement(65, "div");
                fieldset.AddAttribute(66, "class", "col-md-2");
                fieldset.OpenComponent<RadzenLabel>(67);
                fieldset.AddAttribute(68, "Text", "Υπηρεσίες");
                fieldset.AddAttribute(69, "Component", "Services");
                fieldset.AddAttribute(70, "style", "width: 100%");
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.OpenElement(71, "div");
                fieldset.AddAttribute(72, "class", "col-md-7");
                fieldset.OpenComponent<RadzenFieldset>(73);
                fieldset.AddAttribute(74, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<RadzenStack>(75);
                    inner.AddAttribute(76, "Orientation", Orientation.Horizontal);
                    inner.AddAttribute(77, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<RadzenText>(78);
                        header.AddAttribute(79, "Style", "margin-left: 20px; margin-top: 8px;  font-weight: bold; width:300px;");
                        header.AddAttribute(80, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(81, "Υπηρεσίες")));
                        header.CloseComponent();
                        header.OpenComponent<RadzenText>(82);
                        header.AddAttribute(83, "Style", "margin-left: 20px; margin-top: 8px;  font-weight: bold; width:150px;");
                        header.AddAttribute(84, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(85, "Τιμή")));
                        header.CloseComponent();
                        header.OpenComponent<RadzenButton>(86);
                        header.AddAttribute(87, "ButtonStyle", ButtonStyle.Success);
                        header.AddAttribute(88, "Icon", "add");
                        header.AddAttribute(89, "Size", ButtonSize.Medium);
                        header.AddAttribute(90, "Style", "margin-left: 0px; font-weight: bold; width: 50px;");
                        header.AddAttribute(91, "Shade", Shade.Lighter);
                        header.AddAttribute(92, "Variant", Variant.Flat);
                        // Runs AddButtonClick, which adds a blank line.
                        header.AddAttribute(93, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                        // Stops the click from bubbling to the form or the fieldset.
                        header.AddEventStopPropagationAttribute(94, "onclick", true);
                        // Adding lines is possible only while IsPaymentWritable is true. The
                        // delete buttons follow the same rule.
                        header.AddAttribute(95, "Visible", IsPaymentWritable());
                        header.CloseComponent();
                    }));
                    inner.CloseComponent();

                    // Bound directly to payment.PaymentDetails.Items, so adding, removing or
                    // replacing the details shows on the next render.
                    inner.OpenComponent<RadzenDataList<PaymentLineDto>>(96);
                    inner.AddAttribute(97, "AllowPaging", false);
                    inner.AddAttribute(98, "Data", payment.PaymentDetails.Items);
                    inner.AddAttribute(99, "Visible", true);
                    // Each rendered row gets the PaymentLineDto it stands for as product, and the
                    // handlers below act on that line.
                    inner.AddAttribute(100, "Template", (RenderFragment<PaymentLineDto>)(product => line =>
                    {
                        line.OpenComponent<RadzenStack>(101);
                        line.AddAttribute(102, "Orientation", Orientation.Horizontal);
                        line.AddAttribute(103, "ChildContent", (RenderFragment)(row =>
                        {
                            row.OpenComponent<RadzenDropDown<string>>(104);
                            row.AddAttribute(105, "TextProperty", "ServiceName");
                            row.AddAttribute(106, "ValueProperty", "ServiceCode");
                            row.AddAttribute(107, "Style", "width:300px;");
                            // Shares the one paymentServicesCombo list across all rows. Entries
                            // flagged Disabled by UpdateServiceCombo cannot be picked on any row.
                            row.AddAttribute(108, "Data", paymentServicesCombo);
                            // ServiceCodeChange reads the line's ServiceCode, which the
                            // ValueChanged binding on this dropdown writes.
                            row.AddAttribute(109, "Change", EventCallback.Factory.Create<object>(this, args => ServiceCodeChange(args, product)));
                            row.AddAttribute(110, "DisabledProperty", "Disabled");
                            row.AddAttribute(111, "Disabled", IsPaymentReadonly());
                            row.AddAttribute(112, "Name", "paymentServicesCombo");
                            row.AddAttribute(113, "Value", product.ServiceCode);
                            row.AddAttribute(114, "ValueChanged", EventCallback.Factory.Create<string>(this, value => product.ServiceCode = value));
                            row.AddAttribute(115, "ValueExpression", (Expression<Func<string>>)(() => product.ServiceCode));
                            row.CloseComponent();

                            row.OpenComponent<RadzenNumeric<decimal>>(116);
                            row.AddAttribute(117, "TextAlign", TextAlign.Right);
                            // Amounts typed by hand are kept between 0 and 999999.
                            row.AddAttribute(118, "Min", (decimal?)0m);
                            row.AddAttribute(119, "Max", (decimal?)999999m);
                            row.AddAttribute(120, "Style", "width: 150px;");
                            row.AddAttribute(121, "Placeholder", "0.0");
                            row.AddAttribute(122, "Step", "1");
                            row.AddAttribute(123, "Format", "0.00");
                            row.AddAttribute(124, "Name", "Amount");
                            // Each edit of an amount runs Recalc through AmountChange.
                            row.AddAttribute(125, "Change", EventCallback.Factory.Create<decimal>(this, AmountChange));
                            // The up and down arrows are hidden exactly when the box is read-only.
                            row.AddAttribute(126, "ShowUpDown", !GetServiceReadonly(product));
                            row.AddAttribute(127, "ReadOnly", GetServiceReadonly(product));
                            row.AddAttribute(128, "Value", product.Amount);
                            row.AddAttribute(129, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => product.Amount = value));
                            row.AddAttribute(130, "ValueExpression", (Expression<Func<decimal>>)(() => product.Amount));
                            row.CloseComponent();

                            row.OpenComponent<RadzenButton>(131);
                            row.AddAttribute(132, "ButtonStyle", ButtonStyle.Success);
                            row.AddAttribute(133, "Icon", "delete");
                            row.AddAttribute(134, "Size", ButtonSize.Medium);
                            row.AddAttribute(135, "Style", "width: 50px;");
                            row.AddAttribute(136, "Shade", Shade.Lighter);
                            row.AddAttribute(137, "Variant", Variant.Flat);
                            // Passes the row's line so that GridDeleteButtonClick can remove that
                            // exact object.
                            row.AddAttribute(138, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, product)));
                            row.AddEventStopPropagationAttribute(139, "onclick", true);
                            row.AddAttribute(140, "Visible", IsPaymentWritable());
                            row.CloseComponent();
                        }));
                        line.CloseComponent();
                    }));
                    inner.CloseComponent();
                }));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.CloseElement();
            }));
            form.CloseComponent();
        }

        /// <summary>
        /// Payment fieldset. It shows the computed Amount and Remainder, the type dropdown with the
        /// order button, and the state and category dropdowns.
        /// </summary>
        private void BuildPaymentFieldset(RenderTreeBuilder form)
        {
            form.OpenComponent<RadzenFieldset>(150);
            form.AddAttribute(151, "Text", "Πληρωμή");
            form.AddAttribute(152, "ChildContent", (RenderFragment)(fieldset =>
            {
                fieldset.OpenElement(153, "div");
                fieldset.AddAttribute(154, "class", "row");
                fieldset.OpenElement(155, "div");
                fieldset.AddAttribute(156, "class", "col-md-2");
                fieldset.OpenComponent<RadzenLabel>(157);
                fieldset.AddAttribute(158, "Text", "Τελικό Ποσό");
                fieldset.AddAttribute(159, "Component", "Amount");
                fieldset.AddAttribute(160, "style", "width: 100%; font-weight: bold;");
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.OpenElement(161, "div");
                fieldset.AddAttribute(162, "class", "col-md-2");
                fieldset.OpenComponent<RadzenNumeric<decimal>>(163);
                fieldset.AddAttribute(164, "TextAlign", TextAlign.Right);
                fieldset.AddAttribute(165, "style", "width: 100%");
                // Both totals are read-only. Only Recalc and FormSubmit change them.
                fieldset.AddAttribute(166, "ReadOnly", true);
                fieldset.AddAttribute(167, "Format", "0.00");
                fieldset.AddAttribute(168, "ShowUpDown", false);
                fieldset.AddAttribute(169, "Name", "Amount");
                fieldset.AddAttribute(170, "Value", payment.Amount);
                fieldset.AddAttribute(171, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => payment.Amount = value));
                fieldset.AddAttribute(172, "ValueExpression", (Expression<Func<decimal>>)(() => payment.Amount));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.CloseElement();

                fieldset.OpenElement(173, "div");
                fieldset.AddAttribute(174, "class", "row");
                fieldset.OpenElement(175, "div");
                fieldset.AddAttribute(176, "class", "col-md-2");
                fieldset.OpenComponent<RadzenLabel>(177);
                fieldset.AddAttribute(178, "Text", "Υπόλοιπο Οφειλής");
                fieldset.AddAttribute(179, "Component", "Remainder");
                fieldset.AddAttribute(180, "style", "width: 100%; font-weight: bold;");
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.OpenElement(181, "div");
                fieldset.AddAttribute(182, "class", "col-md-2");
                fieldset.OpenComponent<RadzenNumeric<decimal>>(183);
                fieldset.AddAttribute(184, "TextAlign", TextAlign.Right);
                fieldset.AddAttribute(185, "style", "width: 100%");
                fieldset.AddAttribute(186, "ReadOnly", true);
                fieldset.AddAttribute(187, "Format", "0.00");
                fieldset.AddAttribute(188, "ShowUpDown", false);
                fieldset.AddAttribute(189, "Name", "Renainder");
                fieldset.AddAttribute(190, "Value", payment.Remainder);
                fieldset.AddAttribute(191, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => payment.Remainder = value));
                fieldset.AddAttribute(192, "ValueExpression", (Expression<Func<decimal>>)(() => payment.Remainder));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.CloseElement();

                fieldset.OpenElement(193, "div");
                fieldset.AddAttribute(194, "class", "row");
                fieldset.OpenElement(195, "div");
                fieldset.AddAttribute(196, "class", "col-md-2");
                fieldset.OpenComponent<RadzenLabel>(197);
                fieldset.AddAttribute(198, "Text", "Τρόπος Πληρωμής");
                fieldset.AddAttribute(199, "Component", "PaymentType");
                fieldset.AddAttribute(200, "style", "width: 100%; font-weight: bold;");
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.OpenElement(201, "div");
                fieldset.AddAttribute(202, "class", "col-md-3");
                fieldset.OpenComponent<RadzenDropDown<short>>(203);
                fieldset.AddAttribute(204, "TextProperty", "PaymentName");
                fieldset.AddAttribute(205, "ValueProperty", "PaymentType");
                fieldset.AddAttribute(206, "DisabledProperty", "Disabled");
                fieldset.AddAttribute(207, "Style", "width:300px;");
                fieldset.AddAttribute(208, "Data", paymentTypeCombo);
                fieldset.AddAttribute(209, "Change", EventCallback.Factory.Create<object>(this, args => PaymentTypeChange(args)));
                // The type cannot be changed on a read-only payment. Single entries can also be
                // disabled through their Disabled flags.
                fieldset.AddAttribute(210, "Disabled", IsPaymentReadonly());
                fieldset.AddAttribute(211, "Name", "PaymentType");
                fieldset.AddAttribute(212, "Value", payment.PaymentType);
                fieldset.AddAttribute(213, "ValueChanged", EventCallback.Factory.Create<short>(this, value => payment.PaymentType = value));
                fieldset.AddAttribute(214, "ValueExpression", (Expression<Func<short>>)(() => payment.PaymentType));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.OpenElement(215, "div");
                fieldset.AddAttribute(216, "class", "col-md-3");
                fieldset.OpenComponent<RadzenButton>(217);
                fieldset.AddAttribute(218, "ButtonStyle", ButtonStyle.Primary);
                fieldset.AddAttribute(219, "Icon", "write");
                // The text depends on whether payment.PaymentHtml is already filled. See
                // GetCreateViewPaymentButtonName.
                fieldset.AddAttribute(220, "Text", GetCreateViewPaymentButtonName());
                fieldset.AddAttribute(221, "Style", "margin-right: 0.5rem");
                fieldset.AddAttribute(222, "Variant", Variant.Flat);
                fieldset.AddAttribute(223, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PrintOrderButtonClick));
                // Follows paymentButtonEnabled, which UpdatePaymentTypeButton keeps in line with
                // IsAllowedPaymentType.
                fieldset.AddAttribute(224, "Disabled", !paymentButtonEnabled);
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.CloseElement();

                fieldset.OpenElement(225, "div");
                fieldset.AddAttribute(226, "class", "row");
                fieldset.OpenElement(227, "div");
                fieldset.AddAttribute(228, "class", "col-md-2");
                fieldset.OpenComponent<RadzenLabel>(229);
                fieldset.AddAttribute(230, "Text", "Κατάσταση Πληρωμής");
                fieldset.AddAttribute(231, "Component", "PaymentState");
                fieldset.AddAttribute(232, "style", "width: 100%; font-weight: bold;");
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.OpenElement(233, "div");
                fieldset.AddAttribute(234, "class", "col-md-3");
                // This dropdown has no read-only binding. Only single entries are disabled,
                // through paymentStateCombo.
                fieldset.OpenComponent<RadzenDropDown<short>>(235);
                fieldset.AddAttribute(236, "TextProperty", "PaymentStateName");
                fieldset.AddAttribute(237, "ValueProperty", "PaymentState");
                fieldset.AddAttribute(238, "DisabledProperty", "Disabled");
                fieldset.AddAttribute(239, "Style", "width:300px;");
                fieldset.AddAttribute(240, "Data", paymentStateCombo);
                fieldset.AddAttribute(241, "Change", EventCallback.Factory.Create<object>(this, args => PaymentStateChange(args)));
                fieldset.AddAttribute(242, "Name", "PaymentState");
                fieldset.AddAttribute(243, "Value", payment.PaymentState);
                fieldset.AddAttribute(244, "ValueChanged", EventCallback.Factory.Create<short>(this, value => payment.PaymentState = value));
                fieldset.AddAttribute(245, "ValueExpression", (Expression<Func<short>>)(() => payment.PaymentState));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.CloseElement();

                fieldset.OpenElement(246, "div");
                fieldset.AddAttribute(247, "class", "row");
                fieldset.OpenElement(248, "div");
                fieldset.AddAttribute(249, "class", "col-md-2");
                fieldset.OpenComponent<RadzenLabel>(250);
                fieldset.AddAttribute(251, "Text", "Κατηγορία Πληρωμής");
                fieldset.AddAttribute(252, "Component", "PaymentCategory");
                fieldset.AddAttribute(253, "style", "width: 100%; font-weight: bold;");
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.OpenElement(254, "div");
                fieldset.AddAttribute(255, "class", "col-md-3");
                // Category entries are switched on or off through the Disabled flags set when
                // paymentCategoryCombo was built.
                fieldset.OpenComponent<RadzenDropDown<short>>(256);
                fieldset.AddAttribute(257, "TextProperty", "PaymentCategoryName");
                fieldset.AddAttribute(258, "ValueProperty", "PaymentCategory");
                fieldset.AddAttribute(259, "DisabledProperty", "Disabled");
                fieldset.AddAttribute(260, "Style", "width:300px;");
                fieldset.AddAttribute(261, "Data", paymentCategoryCombo);
                fieldset.AddAttribute(262, "Change", EventCallback.Factory.Create<object>(this, args => PaymentCategoryChange(args)));
                fieldset.AddAttribute(263, "Name", "PaymentCategory");
                fieldset.AddAttribute(264, "Value", payment.PaymentCategory);
                fieldset.AddAttribute(265, "ValueChanged", EventCallback.Factory.Create<short>(this, value => payment.PaymentCategory = value));
                fieldset.AddAttribute(266, "ValueExpression", (Expression<Func<short>>)(() => payment.PaymentCategory));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.CloseElement();
            }));
            form.CloseComponent();
        }

        /// <summary>
        /// Extra-info fieldset. It has the button that clones the remainder and a grid of the
        /// payment's log entries. Two message prefixes become links to the related payment.
        /// </summary>
        private void BuildInfoFieldset(RenderTreeBuilder form)
        {
            form.OpenComponent<RadzenFieldset>(270);
            form.AddAttribute(271, "Text", "Λοιπές Πληροφορίες");
            form.AddAttribute(272, "ChildContent", (RenderFragment)(fieldset =>
            {
                fieldset.AddMarkupContent(273, "<div class=\"row\" style=\"margin-top: 1rem\"></div>");
                fieldset.OpenElement(274, "div");
                fieldset.AddAttribute(275, "class", "col-md-3");
                fieldset.OpenComponent<RadzenButton>(276);
                fieldset.AddAttribute(277, "ButtonStyle", ButtonStyle.Primary);
                fieldset.AddAttribute(278, "Icon", "write");
                fieldset.AddAttribute(279, "Text", "Δημιουργία Πληρωμής με το Υπόλοιπο Οφειλής");
                fieldset.AddAttribute(280, "Style", "margin-right: 0.5rem");
                fieldset.AddAttribute(281, "Variant", Variant.Flat);
                fieldset.AddAttribute(282, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewPayment));
                // Shown only for COMPLETE payments without a child, as decided by
                // IsPaymentClonable.
                fieldset.AddAttribute(283, "Visible", IsPaymentClonable());
                fieldset.CloseComponent();
                fieldset.CloseElement();

                fieldset.OpenElement(284, "div");
                fieldset.AddAttribute(285, "class", "col-md-12");
                fieldset.OpenElement(286, "div");
                fieldset.AddAttribute(287, "class", "col-md-2");
                fieldset.OpenComponent<RadzenLabel>(288);
                fieldset.AddAttribute(289, "Text", "Κατάγραφές Πληρωμής / Πορεία");
                fieldset.AddAttribute(290, "style", "font-weight: bold;");
                fieldset.CloseComponent();
                fieldset.CloseElement();

                // Paging, sorting and virtualisation are off, so the grid shows every entry of
                // payment.PaymentLogs at once.
                fieldset.OpenComponent<RadzenDataGrid<PaymentsLogDto>>(291);
                fieldset.AddAttribute(292, "Data", payment.PaymentLogs);
                fieldset.AddAttribute(293, "AllowFiltering", false);
                fieldset.AddAttribute(294, "AllowColumnResize", true);
                fieldset.AddAttribute(295, "AllowSorting", false);
                fieldset.AddAttribute(296, "Density", Density.Compact);
                fieldset.AddAttribute(297, "ColumnWidth", "140px");
                fieldset.AddAttribute(298, "AllowVirtualization", false);
                fieldset.AddAttribute(299, "AllowPaging", false);
                fieldset.AddAttribute(300, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, Grid1LoadData));
                fieldset.AddAttribute(301, "AllowRowSelectOnRowClick", true);
                fieldset.AddAttribute(302, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<PaymentsLogDto>>(303);
                    columns.AddAttribute(304, "Property", "DateCreated");
                    columns.AddAttribute(305, "Title", "Ημερομηνία");
                    columns.AddAttribute(306, "FormatString", "{0:d}");
                    columns.AddAttribute(307, "Width", "50");
                    columns.AddAttribute(308, "Filterable", false);
                    // The stored creation time is converted to the browser's local time and shown
                    // as day/month/year.
                    columns.AddAttribute(309, "Template", (RenderFragment<PaymentsLogDto>)(log => cell =>
                        cell.AddContent(310, log.DateCreated.ToLocalTime().ToString("dd/MM/yyyy"))));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<PaymentsLogDto>>(311);
                    columns.AddAttribute(312, "Property", "PaymentMessage");
                    columns.AddAttribute(313, "Title", "Μήνυμα ");
                    columns.AddAttribute(314, "Width", "120");
                    columns.AddAttribute(315, "Template", (RenderFragment<PaymentsLogDto>)(log => cell =>
                    {
                        // A message that starts with this prefix links to the parent payment, and
                        // one that starts with the next prefix links to the last child payment.
                        if (log.PaymentMessage.StartsWith("Δημιουργία Πάγιας από Μερικώς Εκτελεσμένη"))
                        {
                            cell.OpenElement(316, "div");
                            cell.AddAttribute(317, "class", "col-md-5");
                            cell.OpenComponent<RadzenLink>(318);
                            cell.AddAttribute(319, "style", "display: block; width: 100%");
                            cell.AddAttribute(320, "Icon", "launch");
                            // The link target comes from the payment on this page, not from the
                            // log row.
                            cell.AddAttribute(321, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToPayment(payment.Parent_Payment)));
                            cell.AddAttribute(322, "target", " _blank");
                            cell.AddAttribute(323, "Text", log.PaymentMessage);
                            cell.CloseComponent();
                            cell.CloseElement();
                        }
                        else if (log.PaymentMessage.StartsWith("Δημιουργία Πάγιας με το Υπόλοιπο"))
                        {
                            cell.OpenElement(324, "div");
                            cell.AddAttribute(325, "class", "col-md-5");
                            cell.OpenComponent<RadzenLink>(326);
                            cell.AddAttribute(327, "style", "display: block; width: 100%");
                            cell.AddAttribute(328, "Icon", "launch");
                            // The same link layout, pointing at LastChildPayment.
                            cell.AddAttribute(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToPayment(payment.LastChildPayment)));
                            cell.AddAttribute(330, "target", " _blank");
                            cell.AddAttribute(331, "Text", log.PaymentMessage);
                            cell.CloseComponent();
                            cell.CloseElement();
                        }
                        else
                        {
                            cell.AddContent(332, log.PaymentMessage);
                        }
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<PaymentsLogDto>>(333);
                    columns.AddAttribute(334, "Property", "UserName");
                    columns.AddAttribute(335, "Title", "Χρήστης");
                    columns.AddAttribute(336, "Width", "100");
                    columns.AddAttribute(337, "Filterable", true);
                    columns.CloseComponent();
                }));
                // Keeps a reference to the rendered grid in grid1.
                fieldset.AddComponentReferenceCapture(338, reference => grid1 = (RadzenDataGrid<PaymentsLogDto>)reference);
                fieldset.CloseComponent();
                fieldset.CloseElement();
            }));
            form.CloseComponent();
        }

        /// <summary>
        /// Save and cancel buttons, aligned to the right below the fieldsets.
        /// </summary>
        private void BuildFormButtons(RenderTreeBuilder form)
        {
            form.OpenElement(340, "div");
            form.AddAttribute(341, "class", "row");
            form.OpenElement(342, "div");
            form.AddAttribute(343, "class", "col d-flex justify-content-end");
            form.AddAttribute(344, "style", "margin-top: 1rem");

            form.OpenComponent<RadzenButton>(345);
            form.AddAttribute(346, "ButtonStyle", ButtonStyle.Primary);
            // A submit-type button, so clicking it submits the form and runs FormSubmit through
            // the form's Submit callback.
            form.AddAttribute(347, "ButtonType", ButtonType.Submit);
            form.AddAttribute(348, "Icon", "save");
            form.AddAttribute(349, "Text", "Αποθήκευση");
            // Disabled outside the CREATED, MINOR_ERROR and DELETED states.
            form.AddAttribute(350, "Disabled", IsButtonSubmitDisabled());
            form.AddAttribute(351, "Style", "margin-right: 0.5rem");
            form.AddAttribute(352, "Variant", Variant.Flat);
            // Stores the rendered button so that FormSubmit can disable and re-enable it.
            form.AddComponentReferenceCapture(353, reference => submitButton = (RadzenButton)reference);
            form.CloseComponent();

            form.OpenComponent<RadzenButton>(354);
            form.AddAttribute(355, "ButtonStyle", ButtonStyle.Light);
            form.AddAttribute(356, "Text", "Άκυρο");
            form.AddAttribute(357, "Variant", Variant.Flat);
            // Leaves without saving.
            form.AddAttribute(358, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
            form.CloseComponent();

            form.CloseElement();
            form.CloseElement();
        }

        /// <summary>
        /// forceLoad reloads the page from scratch. Since this component loads its data only in
        /// OnInitializedAsync, a plain navigation to the same route would keep the current instance
        /// and show the old payment.
        /// </summary>
        private void NavigateToPayment(int paymentId)
        {
            NavigationManager.NavigateTo("/payment-edit/" + paymentId.ToString(), forceLoad: true);
        }

        /// <summary>
        /// While no order HTML exists the button offers to create the order, and afterwards it
        /// offers to print it.
        /// </summary>
        protected string GetCreateViewPaymentButtonName()
        {
            if (string.IsNullOrEmpty(payment.PaymentHtml))
            {
                return "Δημιουργία Εντολής Πληρωμής";
            }
            else
            {
                return "Εκτύπωση Εντολής Πληρωμής";
            }
        }

        /// <summary>
        /// When the payment has no order HTML yet, it validates the form, checks the type, asks for
        /// confirmation, generates the HTML, stores it on the payment and shows it. When HTML
        /// already exists, the stored order is shown directly with no validation.
        /// </summary>
        protected async Task PrintOrderButtonClick(MouseEventArgs args)
        {
            if (string.IsNullOrEmpty(payment.PaymentHtml))
            {


                // ValidateForm rejects DIGITAL_BANKING and BANK_TRANSFER through
                // IsAllowedPaymentType. Of the four types listed below, only PAYMENT_ORDER and
                // PAYMENT_CUSTOM can get past this check.
                if (await ValidateForm())
                {


                    // FORTHWITH and ECONOMIC_ORDER payments that pass validation end in the alert
                    // below.
                    if ((payment.PaymentType == PaymentType.PAYMENT_TYPE_PAYMENT_ORDER) || (payment.PaymentType == PaymentType.PAYMENT_TYPE_PAYMENT_CUSTOM) || (payment.PaymentType == PaymentType.PAYMENT_TYPE_DIGITAL_BANKING) || (payment.PaymentType == PaymentType.PAYMENT_TYPE_BANK_TRANSFER)

                        )
                    {
                        bool? confirm = await DialogService.Confirm("Είστε σίγουρος ότι θέλετε να δημιουργήσετε εντολή πληρωμής ; Δεν θα μπορείτε να αλλάξετε κάτι στην Πληρωμή άν αποθηκεύσετε την εγγραφή !", "Προσοχή", new ConfirmOptions() { CancelButtonText = "Ακυρο", OkButtonText = "Ενταξει" });
                        if (confirm == true)
                        {
                            // An empty result, which is also the error result of ViewPaymentOrder,
                            // leaves PaymentHtml unset and opens no dialog.
                            string html = await ViewPaymentOrder();
                            if (!string.IsNullOrEmpty(html))
                            {
                                paymentMarkup = new MarkupString(html);
                                // The HTML is kept only on the object in memory. It is sent to the
                                // server with the payment when FormSubmit saves, and from then on
                                // the button opens the stored order.
                                payment.PaymentHtml = html;
                                await ViewPaymentOrderDialog();
                            }
                        }
                    }
                    else
                    {
                        // show error
                        await DialogService.Alert("Δεν μπορεί να δημιουργηθεί εντολή πληρωμής για τον επιλεγμένο τρόπο πληρωμής.", "Μη αποδεκτός συνδιασμός", null);
                    }
                }

            }
            else
            {
                // Shows the HTML saved earlier without generating it again.
                paymentMarkup = new MarkupString(payment.PaymentHtml);
                await ViewPaymentOrderDialog();
            }
        }


        /// <summary>
        /// Opens a modal without a title that shows paymentMarkup with a print and a cancel button.
        /// Esc does not close it, so one of the two buttons must be used. The dialog result is not
        /// read.
        /// </summary>
        private async Task ViewPaymentOrderDialog()
        {
            await DialogService.OpenAsync("", ds => dialog =>
            {
                dialog.OpenComponent<RadzenStack>(0);
                dialog.AddAttribute(1, "AlignItems", AlignItems.Center);
                dialog.AddAttribute(2, "Gap", "2rem");
                dialog.AddAttribute(3, "Class", "rz-p-12");
                dialog.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(5, "div");
                    content.AddAttribute(6, "id", "html-content");
                    // Because the value is a MarkupString, Blazor inserts it as HTML rather than
                    // as escaped text.
                    content.AddContent(7, paymentMarkup);
                    content.CloseElement();
                    content.AddMarkupContent(8, "<p></p>");

                    content.OpenComponent<RadzenStack>(9);
                    content.AddAttribute(10, "Orientation", Orientation.Horizontal);
                    content.AddAttribute(11, "Gap", "0.5rem");
                    content.AddAttribute(12, "AlignItems", AlignItems.Center);
                    content.AddAttribute(13, "JustifyContent", JustifyContent.SpaceBetween);
                    content.AddAttribute(14, "ChildContent", (RenderFragment)(outer =>
                    {
                        outer.OpenComponent<RadzenStack>(15);
                        outer.AddAttribute(16, "Orientation", Orientation.Horizontal);
                        outer.AddAttribute(17, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<RadzenButton>(18);
                            buttons.AddAttribute(19, "Text", "Εκτυπωση");
                            // Prints the current markup and then closes the dialog with true.
                            buttons.AddAttribute(20, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PrintHtml(paymentMarkup); ds.Close(true); }));
                            buttons.AddAttribute(21, "Style", "width: 140px;");
                            buttons.CloseComponent();

                            buttons.OpenComponent<RadzenButton>(22);
                            buttons.AddAttribute(23, "Text", "Ακυρο");
                            // Closes the dialog with false and does not print.
                            buttons.AddAttribute(24, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(false)));
                            buttons.AddAttribute(25, "ButtonStyle", ButtonStyle.Light);
                            buttons.CloseComponent();
                        }));
                        outer.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                dialog.CloseComponent();
            }, new DialogOptions() { ShowTitle = false, Style = "min-height:auto;min-width:auto;width:auto", CloseDialogOnEsc = false });
        }

        /// <summary>
        /// Printing service used only by PrintHtml.
        /// </summary>
        [Inject]
        private IPrintingService PrintingService { get; set; }


        /// <summary>
        /// Sends the markup's raw HTML to the printing service with PrintType.RawHtml, passing the
        /// second argument as true.
        /// </summary>
        void PrintHtml(MarkupString paymentMarkup)
        {

            PrintingService.Print(paymentMarkup.Value, true, PrintType.RawHtml);
        }
    }

}
