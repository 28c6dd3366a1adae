/*
 * Builds a create-or-edit page for an offer as a hand-written render tree. It either loads an
 * existing offer by Id or starts an empty one for the application given by AppId. From there the
 * user picks a pricelist, runs a server calculation, edits service lines with discounts, previews
 * and prints the offer HTML, and saves. OnInitializedAsync fills the shared state that every
 * render method and handler reads: offer, application, pricelists, the service catalogue and the
 * dropdown entries. Line edits go through ServiceCodeChange, DiscountChange or AmountChange, then
 * UpdateServiceCombo greys out services already in use and Recalc rebuilds offer.Amount. The
 * calculate button copies the server result into one VELVEREN line, and saving needs a nonzero
 * PricelistId and UserId before it calls UpdateOffer or CreateOffer, chosen by editOffer.
 */
using Append.Blazor.Printing;
using Billing.Client.HttpRepository;
using Billing.Client.Services;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using Billing.Shared.UserParticipationsRights;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Billing.Client.Pages.Offers
{
    /// <summary>
    /// Two routes reach the page. Only the second carries AppId, and the AppId route is what later
    /// makes the application-details fieldset visible through isAppDetailsVisible.
    /// </summary>
    [Route("/offer-edit/{Id}")]
    [Route("/offer-edit/{Id}/AppId/{AppId}")]
    public class EditOffer : ComponentBase
    {
        /// <summary>
        /// Starts as an empty object, so handlers and render code have an offer before
        /// OnInitializedAsync finishes. It is later replaced by whole objects returned from the
        /// repository.
        /// </summary>
        protected OfferDto offer = new OfferDto();
        protected bool isValidSelection = true;

        /// <summary>
        /// Set only when saving throws, which makes the danger alert at the top of the page
        /// visible.
        /// </summary>
        protected bool errorVisible;
        protected bool hasNormalProduct;
        protected bool hasEcoScheme;

        /// <summary>
        /// Stays null until initialisation loads it, and the form is hidden while it is null. For
        /// an existing offer it comes from offer.ApplicationSummary, and for a new one from
        /// VelverenRepo.
        /// </summary>
        protected ApplicationSummaryDto application;

        /// <summary>
        /// Pricelists shown in the selection grid. activePricelist holds the chosen Id, with 0
        /// meaning none chosen. That value reaches the offer only when CalculateOffer or ViewOffer
        /// copies it into offer.PricelistId.
        /// </summary>
        protected List<PriceListModel> pricelists;
        protected int activePricelist = 0;

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public string AppId { get; set; }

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
        public IVelverenHttpRepository VelverenRepo { get; set; }

        [Inject]
        public IPricelistHttpRepository PricelistRepo { get; set; }

        [Inject]
        public IOfferHttpRepository OfferRepo { get; set; }

        [Inject]
        public IProductServiceHttpRepository ProductServiceRepo { get; set; }

        /// <summary>
        /// True when an existing offer was loaded or a create call returned an offer. FormSubmit
        /// reads it to choose between UpdateOffer and CreateOffer.
        /// </summary>
        protected bool editOffer = false;


        /// <summary>
        /// Holds configuration loaded by GetConfigData during initialisation. ServiceCodeChange
        /// later reads its Config.Config dictionary for the ECO price bounds, so that load has to
        /// finish first.
        /// </summary>
        [Inject]
        private IVelverenUniverseStore velverenUniverseStore { get; set; }


        /// <summary>
        /// services is the full product catalogue used for prices and for the AllowPriceChange
        /// flags. servicesCombo is the dropdown list built from it, whose Disabled flags
        /// UpdateServiceCombo keeps in step with the offer's lines.
        /// </summary>
        protected IEnumerable<ProductServiceDto> services;
        protected IList<OfferServiceInfo> servicesCombo; 


        /// <summary>
        /// Picks one of three modes from the route. A positive Id loads that offer and takes
        /// precedence over AppId. Otherwise a positive AppId starts a new offer for that
        /// application. With neither, the user is alerted and sent back to the offer list. Either
        /// way the config, pricelists and catalogue are loaded afterwards.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {

                // A missing or non-numeric Id leaves the parsed value at 0, which falls through to
                // the AppId check. For example, /offer-edit/0/AppId/57 starts a new offer for
                // application 57.
                var parsedOfferId = 0;
                int.TryParse(Id, out parsedOfferId);


                var parsedAppId = 0;
                if (AppId is not null)
                {
                    int.TryParse(AppId, out parsedAppId);
                }

                if (parsedOfferId > 0)
                {
                    editOffer = true;

                    // The application summary stored on the loaded offer becomes the page's
                    // application, so the info fieldsets show the data saved with that offer.
                    offer = await this.OfferRepo.GetOffer(parsedOfferId);
                    application = offer.ApplicationSummary;

                }
                else if (parsedAppId > 0)
                {
                    offer = new OfferDto();

                   // The true argument is passed through to GetApplicationSummary as given.
                   application = await this.VelverenRepo.GetApplicationSummary(parsedAppId.ToString(), true);

                }
                else
                {
                    await DialogService.Alert("Ανύπαρκτη Προσφορά / Αίτηση", "Λάθος" , new AlertOptions() { OkButtonText = "OK" });
                    NavigationManager.NavigateTo($"/offers");

                    // Returning here skips loading the config, pricelists and catalogue, so those
                    // fields stay unset while the page navigates away.
                    return;
                }


                await velverenUniverseStore.GetConfigData();

                var results = await PricelistRepo.GetPricelists();
                this.pricelists = results.ToList();

                // The first pricelist is preselected. With an empty list, activePricelist stays 0,
                // and calculating then sends PricelistId 0, which blocks saving and previewing.
                if (pricelists.Count > 0)
                {
                    activePricelist=pricelists[0].Id;
                }

                // The false argument is passed through to GetProductServices as given. The result
                // is enumerated both to build the dropdown and, later, in every price lookup.
                this.services = await this.ProductServiceRepo.GetProductServices(false);

                servicesCombo = new List<OfferServiceInfo>();

                foreach (var service in services)
                {
                    // Each dropdown entry shows "code-name" and starts enabled; the services of the
                    // lines loaded with an existing offer are disabled just below.
                    servicesCombo.Add(new OfferServiceInfo(service.ServiceCode + "-" + service.Name, service.ServiceCode, false) );
                }

                // Disables the dropdown entries of services that the loaded offer's lines already
                // use. For a new offer there are no lines, so every entry stays enabled.
                UpdateServiceCombo();

            }
            catch (Exception e)
            {
                // Any failure during loading leaves the fields set so far in place and only
                // reports the error. The page stays open, and the form stays hidden while
                // application is still null.
                Console.WriteLine("EditOffer Init: " +e.Message);
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Λάθος", Detail = "Αδυναμία εμφάνισης προσφοράς" });

            }
        }

        /// <summary>
        /// Rebuilds offer.Amount from the lines. Every non-PAG line's Amount is summed, and the PAG
        /// service's catalogue price is then applied as a percentage of that sum. The result is
        /// added to the total and written onto a PAG line. Every line edit, delete and VELVEREN
        /// update ends here.
        /// </summary>
        private async Task Recalc()
        {
            decimal total = 0;
            var foundPAG = false;
            decimal pagVal = 0;

            try
            {

                PaymentLineDto firstPag = null;
                // A PAG line is left out of the sum it is a percentage of. Each PAG line met
                // overwrites firstPag, so after the loop the variable holds the last PAG line in
                // the list, and only that line receives the computed amount.
                foreach (var line in offer.OfferDetails.Items)
                {
                    if (line.ServiceCode == PaymentHelper.PaymentCode_PAG)
                    {
                        // First throws when the catalogue has no PAG service. The catch below then
                        // leaves the total at whatever had been summed before that line.
                        var service = services.First(s => s.ServiceCode == PaymentHelper.PaymentCode_PAG);

                        if (service != null)
                        {
                            pagVal = service.Price;
                            foundPAG = true;
                        }


                        firstPag = line;

                        continue;
                    }

                    total += line.Amount;
                }

                if (foundPAG)
                {
                    // The PAG price is read as a percent. For example, lines of 100 and 300 give a
                    // total of 400, and a PAG price of 5 gives 400 * 0.05 = 20, so the PAG line
                    // shows 20 and the offer total becomes 420.
                    var pagAmount = total * (pagVal /100);
                    total += pagAmount;
                    if( firstPag != null )
                     firstPag.Amount = pagAmount;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Recalc:" + ex.ToString());
            }
            // Written outside the try, so the offer amount is updated even when the loop fails
            // part-way.
            offer.Amount = total;
        }





        /// <summary>
        /// Runs after a line's service is picked in the dropdown. It derives the line's price from
        /// the catalogue entry for the new code, sets it as both list and final amount with no
        /// discount, refreshes the dropdown flags, and recalculates the total. It relies on the
        /// dropdown's ValueChanged binding having already stored the new code in line.ServiceCode.
        /// </summary>
        protected async Task ServiceCodeChange(object obj, PaymentLineDto line)
        {
            line.Amount = 0;


            // First throws when line.ServiceCode is not in the catalogue. The handler then stops
            // after zeroing the amount, without refreshing the combo or the total.
            var service = services.First(s => s.ServiceCode == line.ServiceCode);

            if( service != null )
            {

                // Price stays 0 for PAG because its amount is a percentage that Recalc fills in
                // from the other lines.
                var price = 0.0m;

                if( service.ServiceCode == PaymentHelper.PaymentCode_DIASRF)
                {
                    price = service.Price;
                }
                else if (service.ServiceCode == PaymentHelper.PaymentCode_PAG)
                {
                }
                else if (service.ServiceCode == PaymentHelper.PaymentCode_VELVEREN23)
                {
                    // The VELVEREN line takes the amount returned by the last offer calculation, which
                    // is 0 before any calculation.
                    price = offer.CalculatedAmount;
                }
                else if (service.ServiceCode == PaymentHelper.PaymentCode_ECO61)
                {
                    // A missing or unparsable config value leaves its bound at 0. With a maximum
                    // of 0, any positive result is clamped down to 0 by the second check.
                    decimal min = 0;
                    decimal max = 0;

                    if (velverenUniverseStore.Config.Config.TryGetValue(ConfigDto.config_ECO61_min, out var minS))
                    {
                        decimal.TryParse(minS, out min);
                    }
                    if (velverenUniverseStore.Config.Config.TryGetValue(ConfigDto.config_ECO61_max, out var maxS))
                    {
                        decimal.TryParse(maxS, out max);
                    }

                    // The ECO61 price is the application's cultivation area times the catalogue
                    // unit price, or 0 without an application. For example, 12.5 × 8 = 100.
                    var totalCalc = (application?.FieldsTotalCultivationArea ?? 0) * service.Price;

                    // The minimum is applied first and the maximum last, so the maximum wins when
                    // the bounds cross. With min 150 and max 120, a result of 100 rises to 150 and
                    // then falls to 120.
                    if (totalCalc < min)
                        totalCalc = min;

                    if (totalCalc > max)
                        totalCalc = max;

                    price = totalCalc;

                }
                else if (service.ServiceCode == PaymentHelper.PaymentCode_ECO74)
                {
                    decimal eco74min = 0;
                    decimal eco74max = 0;

                    // Reads its own ECO74 min and max keys the same way as ECO61, so a missing key
                    // again leaves that bound at 0.
                    if (velverenUniverseStore.Config.Config.TryGetValue(ConfigDto.config_ECO74_min, out var minS))
                    {
                        decimal.TryParse(minS, out eco74min);
                    }
                    if (velverenUniverseStore.Config.Config.TryGetValue(ConfigDto.config_ECO74_max, out var maxS))
                    {
                        decimal.TryParse(maxS, out eco74max);
                    }


                    var totalCalc = 0m * service.Price;

                    // Clamped in the same order as ECO61: first up to the configured minimum, then
                    // down to the configured maximum.
                    if (totalCalc < eco74min)
                        totalCalc = eco74min;

                    if (totalCalc > eco74max)
                        totalCalc = eco74max;

                    price = totalCalc;

                }
                else
                {
                    // Every other code, like DIASRF above, takes its plain catalogue price.
                    price = service.Price;
                }


                // The list price and final price start equal, and the discount is reset. A later
                // DiscountChange or AmountChange then works from this price.
                line.Amount = price;
                line.CalculatedAmount = price;
                line.Discount = 0;

                
            }

            // Refreshed before the total, so the newly chosen service is greyed out in every
            // line's dropdown and the previous one is released.
            UpdateServiceCombo();

            await Recalc();
        }

        /// <summary>
        /// Rebuilds every dropdown entry's Disabled flag from the current lines. It first enables
        /// all entries, then disables each one whose code a line uses. Resetting first is what
        /// re-enables a service after its line is removed or switched. For example, with lines A
        /// and B, only entries A and B end up disabled.
        /// </summary>
        private void UpdateServiceCombo()
        {
            foreach(var service in servicesCombo)
            {
                service.Disabled = false;
            }

            foreach( var line in offer.OfferDetails.Items )
            {
               // A line with no service yet, such as one just added, matches no entry and disables
               // nothing.
               var found = servicesCombo.Where( t => t.ServiceCode == line.ServiceCode ).FirstOrDefault();

                if( found != null )
                {
                        found.Disabled = true;

                }
            }
        }

        /// <summary>
        /// Linear search that returns the first line with the given code, or null when no line has
        /// it. AddOrUpdateVelverenOffer uses it to keep a single VELVEREN line.
        /// </summary>
        protected PaymentLineDto FindPaymentLine(string serviceCode)
        {

            foreach ( var line in offer.OfferDetails.Items )
            {
                   if(line.ServiceCode ==  serviceCode )
                   {
                    return line;
                   }
            }
           
            return null;
        }

        /// <summary>
        /// Makes sure exactly one VELVEREN line exists and holds the latest calculated amount, as its
        /// list and final amounts with no discount.
        /// </summary>
        protected async Task AddOrUpdateVelverenOffer()
        {
            // Reusing the existing line keeps its position in the list, so repeated calculations
            // never add a second VELVEREN line.
            var line = FindPaymentLine(PaymentHelper.PaymentCode_VELVEREN23);

            if( line == null )
            { 
                line = new PaymentLineDto();
                line.ServiceCode = PaymentHelper.PaymentCode_VELVEREN23;
                // A new VELVEREN line starts with its list and final amounts equal, which means a 0%
                // discount.
                line.CalculatedAmount = offer.CalculatedAmount;
                line.Amount = offer.CalculatedAmount;

                offer.OfferDetails.Items.Add(line);
            }
            else
            {
                // Updating also resets any discount the user had typed on this line, because both
                // amounts are overwritten with the new calculation.
                line.CalculatedAmount = offer.CalculatedAmount;
                line.Amount = offer.CalculatedAmount;
                line.Discount = 0;
            }

            // The VELVEREN code becomes disabled in the dropdowns, so no other line can pick it.
            // Recalc then folds the new amount into the total and the PAG percentage.
            UpdateServiceCombo();

            await Recalc();
        }

        /// <summary>
        /// Saves through the repository and returns to the offer list on success. Both paths need
        /// an offer with a nonzero PricelistId and UserId, which a successful calculation is
        /// expected to provide. In edit mode a failed check does nothing and shows no message,
        /// while in create mode it shows an alert.
        /// </summary>
        protected async Task FormSubmit()
        {
            try
            {
                if( editOffer)
                {
                    if (offer != null && offer.PricelistId != 0 && offer.UserId != 0)
                    {
                        await OfferRepo.UpdateOffer(offer);
                        NavigationManager.NavigateTo($"/offers");
                    }

                }
                else
                {

                    if (offer != null && offer.PricelistId != 0 && offer.UserId != 0)
                    {
                        // The returned offer replaces the local one. A null result leaves the page
                        // open with the entered offer, and the next save takes the create path again.
                        var created = await OfferRepo.CreateOffer(offer);

                        // Only a non-null result marks the page as editing and navigates away.
                        if (created != null)
                        {
                            offer = created;
                            editOffer = true;

                            NavigationManager.NavigateTo($"/offers");
                        }
                    }
                    else
                    {
                        await DialogService.Alert("Πρέπει να υπολογιστεί πρώτα η προσφορά", "Λάθος", new AlertOptions() { OkButtonText = "OK" });

                    }
                }
            }
            catch (Exception)
            {
                // Any exception from either repository call keeps the page open and shows both a
                // notification and the top alert.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Λάθος", Detail = "Προέκυψε Λάθος αποθηκεύοντας αλλαγές" });
                errorVisible = true;
            }
        }

        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            // Leaves without saving, so unsaved line edits are dropped.
            NavigationManager.NavigateTo($"/offers");
        }

        /// <summary>
        /// Sends the offer, with the current application and chosen pricelist attached, to the
        /// server for calculation. The returned object then replaces the local offer, so later
        /// reads of lines, CalculatedAmount and PricelistId all come from it.
        /// CalculateOfferButtonClick calls this before AddOrUpdateVelverenOffer.
        /// </summary>
        protected async Task CalculateOffer()
        {
            try
            {
                // Both assignments have to happen before the call because the server calculation
                // reads them from the offer. ViewOffer repeats them for the same reason.
                offer.ApplicationSummary = application;
                offer.PricelistId = activePricelist;

                offer = await OfferRepo.CalculateOffer(offer);
            }
            catch (Exception)
            {
                // On failure the previous offer object is kept. The caller still goes on to
                // AddOrUpdateVelverenOffer, which then uses the old CalculatedAmount.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Λάθος", Detail = "Αδυναμία υπολογισμού προσφοράς" });
            }
        }

        /// <summary>
        /// Asks the server to render the offer as HTML, after attaching the same application and
        /// pricelist that CalculateOffer sends. It returns the markup unencoded for the preview
        /// dialog. Any failure is turned into a fixed error paragraph instead of an exception.
        /// </summary>
        protected async Task<MarkupString> ViewOffer()
        {
            try
            {
                offer.ApplicationSummary = application;
                offer.PricelistId = activePricelist;


                var markup = await OfferRepo.CalculateHtml(offer);

                return new MarkupString(markup);

            }
            catch (Exception)
            {
                return new MarkupString("<p>Αδυναμία δημιουργίας HTML προσφοράς</p>");
            }
        }

        /// <summary>
        /// Looks a rights code up in RightsHelper.RightsInfo. An unknown code gives an empty
        /// string, so the description cell is blank.
        /// </summary>
        protected string GetRightName(string code)
        {
            if (RightsHelper.RightsInfo.TryGetValue(code, out var found))
            {
                return found.Name;
            }
            return String.Empty;
        }

        protected string GetFormattedValue(ApplicationRightsDistributionDto right, decimal value)
        {
            // The en-US culture fixes the separators whatever the browser culture is. For example,
            // 1234567.891 becomes "1,234,567.89", and 0 becomes "0.00".
            return string.Format(new System.Globalization.CultureInfo("en-US"), "{0:#,##0.00}", value);
        }

        /// <summary>
        /// Same format as GetFormattedValue, except that rows whose Regional_type starts with
        /// RightsHelper.Synolo get an empty cell. The grids use it for the quantity and unit-value
        /// columns only, so those rows still show their totals.
        /// </summary>
        protected string GetFormattedSkipSumValue(ApplicationRightsDistributionDto right, decimal value)
        {
            if ( right.Regional_type.StartsWith(RightsHelper.Synolo) )
            {
                return "";
            }
            return string.Format(new System.Globalization.CultureInfo("en-US"), "{0:#,##0.00}", value);
        }

        protected async Task AddButtonClick()
        {
            // The new line has no service yet, so the refresh below changes no flags and the total
            // is left as it was.
            offer.OfferDetails.Items.Add(new PaymentLineDto());
            UpdateServiceCombo();
        }


        /// <summary>
        /// Removes the clicked line, found by reference, then recalculates and releases its service
        /// in the dropdowns.
        /// </summary>
        protected async Task GridDeleteButtonClick(MouseEventArgs args, PaymentLineDto offerItem)
        {

            foreach (var line in offer.OfferDetails.Items)
            {
                if (line == offerItem)
                {
                    // Removing an item while enumerating the same list would make the next loop
                    // step throw, so the break right after the updates is required.
                    offer.OfferDetails.Items.Remove(offerItem);

                    await Recalc();

                    UpdateServiceCombo();

                    break;
                }
            }


        }

        protected bool isAppDetailsVisible()
        {
            // Checks for "AppId" anywhere in the current URI, which the second route always
            // contains. The application-details fieldset is therefore shown only when the page was
            // opened for an application.
            if (NavigationManager.Uri.Contains("AppId"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The field has already written the new discount through its ValueChanged binding, so args
        /// is not read. The final amount is rebuilt from the list price. For example, a list price
        /// of 200 with a discount of 10 gives 200 - 20 = 180.
        /// </summary>
        protected async Task DiscountChange(decimal args, PaymentLineDto line)
        {
            line.Amount = line.CalculatedAmount - (line.CalculatedAmount * line.Discount / 100);

            await Recalc();
        }


        /// <summary>
        /// Called from both the list-price and the final-price fields. It derives the discount
        /// percent from the two amounts. For example, list 200 with final 150 gives (200 - 150) /
        /// 200 * 100 = 25. Editing the list price to 250 while the final price stays 150 gives 40.
        /// </summary>
        protected async Task AmountChange(decimal args, PaymentLineDto line)
        {

            // Nothing happens before a calculation has produced a positive offer.CalculatedAmount.
            // The nonzero list price also keeps the division defined. Skipping Recalc here leaves
            // offer.Amount as it was.
            if( offer.CalculatedAmount  > 0 && line.CalculatedAmount != 0 )
            { 
                line.Discount = (line.CalculatedAmount  - (line.Amount)) / line.CalculatedAmount *100;

                await Recalc();
            }
        }


        /// <summary>
        /// Returns the catalogue's AllowPriceChange flag for the line's service, and false when the
        /// code is not in the catalogue.
        /// </summary>
        protected bool IsServiceSystemDefined(PaymentLineDto line)
        {
            var found = services.Where( s => s.ServiceCode == line.ServiceCode).FirstOrDefault();


            if (found != null)
            {
                return found.AllowPriceChange;
            }


            return false;
        }

        /// <summary>
        /// Returns true (disable editing) only for services listed as fixed-price, except VELVEREN. VELVEREN
        /// stays editable even when its price is fixed, and unknown codes stay editable.
        /// </summary>
        protected bool IsServiceSystemDefinedExceptVELVEREN(PaymentLineDto line)
        { 
            var found = services.Where(s => s.ServiceCode == line.ServiceCode).FirstOrDefault();

            if( found != null )
            {
                if(found.AllowPriceChange)
                {
                    return false;
                }
                else
                {
                    if(found.ServiceCode == PaymentHelper.PaymentCode_VELVEREN23)
                    {
                        return false;
                    }
                    return true;    //disable
                }
                
            }

            return false;
        }

        /// <summary>
        /// Returns true only for services that allow price changes and are not VELVEREN.
        /// </summary>
        protected bool DoNotAllowPriceChange(PaymentLineDto line)
        { 
                  var found = services.Where(s => s.ServiceCode == line.ServiceCode).FirstOrDefault();

                    if( found != null )
                    {
                        if(found.AllowPriceChange)
                        {
                            if(found.ServiceCode == PaymentHelper.PaymentCode_VELVEREN23)
                            {
                                return false;
                            }
                            return true;
                        }
                    }

            return false;

        }

        /// <summary>
        /// Lays out the page: inline styles, the page title, an error alert driven by errorVisible,
        /// and a template form over application. The form's content comes from BuildFormContent and
        /// its submit goes to FormSubmit.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style>\r\n    .rz-button {\r\n        text-transform: none;\r\n    }\r\n\r\n\r\n    .rz-column-title-content {\r\n        font-weight: bold;\r\n    }\r\n</style>\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"print.min.css\">\r\n\r\n");

            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Σύνοψη Αίτισης")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-12");

            builder.OpenComponent<RadzenAlert>(5);
            builder.AddAttribute(6, "Shade", Shade.Lighter);
            builder.AddAttribute(7, "Variant", Variant.Flat);
            builder.AddAttribute(8, "Size", AlertSize.Small);
            builder.AddAttribute(9, "AlertStyle", AlertStyle.Danger);
            builder.AddAttribute(10, "Visible", errorVisible);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, "Λάθος Αίτησης")));
            builder.CloseComponent();

            // The form is bound to the application summary, not the offer. It is hidden until
            // application is loaded, and the offer's own fields are bound separately inside it.
            builder.OpenComponent<RadzenTemplateForm<ApplicationSummaryDto>>(12);
            builder.AddAttribute(13, "Data", application);
            builder.AddAttribute(14, "Visible", application != null);
            // The submitted application object is not passed on, because FormSubmit works only on
            // the offer field.
            builder.AddAttribute(15, "Submit", EventCallback.Factory.Create<ApplicationSummaryDto>(this, FormSubmit));
            // The EditContext the form supplies is ignored, and the same content builder is used
            // every time.
            builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Stacks the four fieldsets (application info, application details, offer calculation,
        /// services) above the save and cancel buttons. Each fieldset's content comes from its own
        /// builder method.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddAttribute(1, "Text", "Στοιχεία Αίτησης");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildApplicationInfo);
            builder.CloseComponent();

            builder.OpenComponent<RadzenFieldset>(3);
            builder.AddAttribute(4, "Text", "Δεδομένα Αίτησης");
            // Re-evaluated on every render from the current URI.
            builder.AddAttribute(5, "Visible", isAppDetailsVisible());
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildApplicationDetails);
            builder.CloseComponent();

            builder.OpenComponent<RadzenFieldset>(7);
            builder.AddAttribute(8, "Text", "Υπολογισμός Προσφοράς VELVEREN");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildOfferCalculation);
            builder.CloseComponent();

            builder.OpenComponent<RadzenFieldset>(10);
            builder.AddAttribute(11, "Text", "Υπηρεσίες");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildServices);
            builder.CloseComponent();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "row");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col d-flex justify-content-end");
            builder.AddAttribute(17, "style", "margin-top: 1rem");

            // A submit-type button, so clicking it submits the enclosing form, which leads to
            // FormSubmit.
            builder.OpenComponent<RadzenButton>(18);
            builder.AddAttribute(19, "ButtonStyle", ButtonStyle.Primary);
            builder.AddAttribute(20, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(21, "Icon", "save");
            builder.AddAttribute(22, "Text", "Αποθήκευση");
            builder.AddAttribute(23, "Style", "margin-right: 0.5rem");
            builder.AddAttribute(24, "Variant", Variant.Flat);
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(25);
            builder.AddAttribute(26, "ButtonStyle", ButtonStyle.Light);
            builder.AddAttribute(27, "Text", "Άκυρο");
            builder.AddAttribute(28, "Variant", Variant.Flat);
            builder.AddAttribute(29, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the application number as a link that opens application.Url in a new tab, followed
        /// by four read-only rows. It reads application members directly.
        /// </summary>
        private void BuildApplicationInfo(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-3");
            builder.OpenComponent<RadzenLabel>(4);
            builder.AddAttribute(5, "Text", "Αριθμός αίτησης");
            builder.AddAttribute(6, "style", "width: 100%");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-md-5");
            builder.OpenComponent<RadzenLink>(9);
            builder.AddAttribute(10, "style", "display: block; width: 100%");
            builder.AddAttribute(11, "Icon", "launch");
            builder.AddAttribute(12, "Path", application.Url);
            builder.AddAttribute(13, "target", "_blank");
            builder.AddAttribute(14, "Text", application.Id);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Each helper call gets its own sequence number (20–23), clear of the 0–14 used above,
            // because the helper opens a region keyed by that number.
            AddInfoRow(builder, 20, "col-md-3", "ΑΦΜ", "Tax_number", application.Tax_number, "Tax_number");
            AddInfoRow(builder, 21, "col-md-3", "Επωνυμία", "name", application.Name, "Name");
            AddInfoRow(builder, 22, "col-md-3", "Επίθετο", "LastName", application.Last_name, "LastName");
            AddInfoRow(builder, 23, "col-md-3", "Όνομα", "FirstName", application.First_name, "FirstName");
        }

        /// <summary>
        /// Emits a label/value row inside its own region. The region restarts numbering, so the
        /// inner sequence numbers 0–14 can repeat across calls, provided each call's sequence is
        /// unique in its parent builder.
        /// </summary>
        private static void AddInfoRow(RenderTreeBuilder builder, int sequence, string labelClass, string label, string component, string value, string name)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", labelClass);
            builder.OpenComponent<RadzenLabel>(4);
            builder.AddAttribute(5, "Text", label);
            builder.AddAttribute(6, "Component", component);
            builder.AddAttribute(7, "style", "width: 100%");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-md-5");
            builder.OpenComponent<RadzenLabel>(10);
            builder.AddAttribute(11, "style", "display: block; width: 100%");
            builder.AddAttribute(12, "Text", value);
            builder.AddAttribute(13, "Name", name);
            builder.AddAttribute(14, "ReadOnly", "true");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds three tabs with the first one selected. The second tab shows the rights
        /// distribution grid, the third the redistribution grid and its message. Both grids read
        /// application.RightsDistribution.
        /// </summary>
        private void BuildApplicationDetails(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTabs>(0);
            builder.AddAttribute(1, "SelectedIndex", 0);
            builder.AddAttribute(2, "Style", "text-transform: none");
            builder.AddAttribute(3, "Tabs", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<RadzenTabsItem>(0);
                tabs.AddAttribute(1, "Text", "Υπολογισμένα Δεδομένα Αίτησης");
                tabs.AddAttribute(2, "ChildContent", (RenderFragment)BuildCalculatedData);
                tabs.CloseComponent();

                tabs.OpenComponent<RadzenTabsItem>(3);
                tabs.AddAttribute(4, "Text", "Εκτίμηση Πορείας Δικαιωμάτων");
                tabs.AddAttribute(5, "ChildContent", (RenderFragment)(content => AddRightsGrid(content, 0, application.RightsDistribution.Distribution, BuildDistributionColumns)));
                tabs.CloseComponent();

                tabs.OpenComponent<RadzenTabsItem>(6);
                tabs.AddAttribute(7, "Text", "Αναδιανεμητική Ενίσχυση");
                tabs.AddAttribute(8, "ChildContent", (RenderFragment)BuildRedistribution);
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildCalculatedData(RenderTreeBuilder builder)
        {
            // These values are formatted with the current culture, unlike the grid cells, which
            // always use en-US separators.
            AddInfoRow(builder, 0, "col-md-4", "Σύνολο Αξίας Δικαιωμάτων", "Rights", application.RightsValue.ToString("0.00"), "RightsValue");
            AddInfoRow(builder, 1, "col-md-4", "Ποσότητα Δικαιωμάτων", "Rights", application.RightsQuantity.ToString("0.00"), "RightsValue");
            AddInfoRow(builder, 2, "col-md-4", "Σύνολο Δηλωθείσας Έκτασης", "FieldsArea", application.FieldsTotalArea.ToString("0.00"), "FieldsArea");
            AddInfoRow(builder, 3, "col-md-4", "Σύνολο Αιτηθείσας Έκτασης", "FieldsArea", application.FieldsTotalCultivationArea.ToString("0.00"), "FieldsArea");
            AddInfoRow(builder, 4, "col-md-4", "Σύνολο Επιλέξιμης Έκτασης (EE)", "FieldsArea", application.TotalEpileximiEktasi_EE.ToString("0.00"), "FieldsArea");
            AddInfoRow(builder, 5, "col-md-4", "Σύνολο Ολικής Επιλέξιμης Έκτασης (OEE+ΑΠ)", "FieldsArea", application.TotalEpileximiEktasi_OEEAP.ToString("0.00"), "FieldsArea");
            AddInfoRow(builder, 6, "col-md-4", "Σύνολο Αιτιθήσας Επιλέξιμης Έκτασης (ΑΕΕ)", "FieldsArea", application.TotalAitithisaEpileximiEktasi_AEE.ToString("0.00"), "FieldsArea");
            AddInfoRow(builder, 7, "col-md-4", "Σύνολο Αιτιθήσας Επιλέξιμης Έκτασης Βοσκοτόπων (ΑΕΕ Βοσκ)", "FieldsArea", application.TotalAitithisaEpileximiEktasiVosk_AEEVosk.ToString("0.00"), "FieldsArea");
            AddInfoRow(builder, 8, "col-md-4", "Αριθμός Μέτρων", "MeasuresCount", application.MeasuresCount.ToString("0"), "MeasuresCount");
            AddInfoRow(builder, 9, "col-md-4", "Αριθμός Εγγράφων", "DocumentsCount", application.DocumentsCount.ToString("0"), "DocumentsCount");
            AddInfoRow(builder, 10, "col-md-4", "Αριθμός Στάβλων", "StablesCount", application.StablesCount.ToString("0"), "StablesCount");
            AddInfoRow(builder, 11, "col-md-4", "Ζωικό Κεφάλαιο MMZ", "MMZCount", application.MMZCount.ToString("0.00"), "MMZCount");
            AddInfoRow(builder, 12, "col-md-4", "Ζωικό Κεφάλαιο χωρίς ΜΜΖ", "NonMMZCount", application.NonMMZCount.ToString("0.00"), "NonMMZCount");
        }

        /// <summary>
        /// Wraps a read-only rights grid with no filtering, paging, sorting or virtualisation in a
        /// region. The caller passes the rows and a builder for the columns, so the distribution
        /// and redistribution tabs share one grid setup.
        /// </summary>
        private static void AddRightsGrid(RenderTreeBuilder builder, int sequence, IEnumerable<ApplicationRightsDistributionDto> data, RenderFragment columns)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGrid<ApplicationRightsDistributionDto>>(0);
            builder.AddAttribute(1, "ColumnWidth", "140px");
            builder.AddAttribute(2, "AllowColumnResize", true);
            builder.AddAttribute(3, "AllowFiltering", false);
            builder.AddAttribute(4, "AllowPaging", false);
            builder.AddAttribute(5, "AllowSorting", false);
            builder.AddAttribute(6, "AllowVirtualization", false);
            builder.AddAttribute(7, "Data", data);
            builder.AddAttribute(8, "Columns", columns);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A property-bound column that shows Regional_type as it is stored.
        /// </summary>
        private static void AddRegionColumn(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<ApplicationRightsDistributionDto>>(0);
            builder.AddAttribute(1, "Property", "Regional_type");
            builder.AddAttribute(2, "Title", "Περιφέρεια");
            builder.AddAttribute(3, "Width", "70");
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A template column whose cell text comes from getText. The function runs per row on each
        /// render, so values always reflect the current row.
        /// </summary>
        private static void AddRightsColumn(RenderTreeBuilder builder, int sequence, string title, string width, Func<ApplicationRightsDistributionDto, string> getText)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<ApplicationRightsDistributionDto>>(0);
            builder.AddAttribute(1, "Title", title);
            builder.AddAttribute(2, "Width", width);
            builder.AddAttribute(3, "Template", (RenderFragment<ApplicationRightsDistributionDto>)(right => cell => cell.AddContent(0, getText(right))));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Region column, description, quantity, then a unit and total value per year. The
        /// unit-value and quantity cells go through GetFormattedSkipSumValue, so they are blank on
        /// rows whose type starts with RightsHelper.Synolo, while the year totals are always shown.
        /// </summary>
        private void BuildDistributionColumns(RenderTreeBuilder builder)
        {
            AddRegionColumn(builder, 0);
            AddRightsColumn(builder, 1, "Περιγραφή", "50", right => GetRightName(right.Regional_type));
            AddRightsColumn(builder, 2, "Αριθμός ΔΒΕ", "80", right => GetFormattedSkipSumValue(right, right.Quantity_current_year));
            AddRightsColumn(builder, 3, "Μον. Αξία 2022", "80", right => GetFormattedSkipSumValue(right, right.Unit_Year22));
            AddRightsColumn(builder, 4, "Συν. Αξία 2022", "80", right => GetFormattedValue(right, right.Total_Year22));
            AddRightsColumn(builder, 5, "Μον. Αξία 2023", "80", right => GetFormattedSkipSumValue(right, right.Unit_Year23));
            AddRightsColumn(builder, 6, "Συν. Αξία 2023", "80", right => GetFormattedValue(right, right.Total_Year23));
            AddRightsColumn(builder, 7, "Μον. Αξία 2024", "80", right => GetFormattedSkipSumValue(right, right.Unit_Year24));
            AddRightsColumn(builder, 8, "Συν. Αξία 2024", "80", right => GetFormattedValue(right, right.Total_Year24));
            AddRightsColumn(builder, 9, "Μον. Αξία 2025", "80", right => GetFormattedSkipSumValue(right, right.Unit_Year25));
            AddRightsColumn(builder, 10, "Συν. Αξία 2025", "80", right => GetFormattedValue(right, right.Total_Year25));
            AddRightsColumn(builder, 11, "Μον. Αξία 2026", "80", right => GetFormattedSkipSumValue(right, right.Unit_Year26));
            AddRightsColumn(builder, 12, "Συν. Αξία 2026", "80", right => GetFormattedValue(right, right.Total_Year26));
        }

        /// <summary>
        /// A vertical stack with an error label, shown only when RightsDistribution.ErrorMessage is
        /// non-empty, above the redistribution grid.
        /// </summary>
        private void BuildRedistribution(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddAttribute(1, "Orientation", Orientation.Vertical);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenLabel>(0);
                content.AddAttribute(1, "style", "display: block; width: 100%; color: red; background: lightyellow;");
                content.AddAttribute(2, "Text", application.RightsDistribution.ErrorMessage);
                content.AddAttribute(3, "Visible", !string.IsNullOrEmpty(application.RightsDistribution.ErrorMessage));
                content.CloseComponent();

                // Sequence 4 follows the label's 0–3 in the same builder.
                AddRightsGrid(content, 4, application.RightsDistribution.ReDistribution, BuildRedistributionColumns);
            }));
            builder.CloseComponent();
        }

        private void BuildRedistributionColumns(RenderTreeBuilder builder)
        {
            AddRegionColumn(builder, 0);
            AddRightsColumn(builder, 1, "Περιγραφή", "50", right => GetRightName(right.Regional_type));
            // The hectare and equivalent-hectare cells are filled only for rows whose
            // Regional_type starts with "ΠΕ". The amount column is filled for every row.
            AddRightsColumn(builder, 2, "Εκτάρια", "100", right => right.Regional_type.StartsWith("ΠΕ") ? GetFormattedValue(right, right.Quantity_current_year) : "");
            AddRightsColumn(builder, 3, "Ισοδύναμα Εκτάρια Αναδιανεμητικής", "100", right => right.Regional_type.StartsWith("ΠΕ") ? GetFormattedValue(right, right.EquivalentHectars) : "");
            AddRightsColumn(builder, 4, "Ποσό Αναδιανεμητικής", "100", right => GetFormattedValue(right, right.RedistributeValue));
        }

        /// <summary>
        /// Puts the pricelist picker and calculate button next to a read-only display of
        /// offer.CalculatedAmount. The display shows the server's last result, or 0 before any
        /// calculation.
        /// </summary>
        private void BuildOfferCalculation(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(2, "class", "row");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-4");
            builder.OpenComponent<RadzenStack>(5);
            builder.AddAttribute(6, "Orientation", Orientation.Vertical);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPricelistSelection);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-md-5");
            builder.OpenComponent<RadzenStack>(10);
            builder.AddAttribute(11, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", "col-md-3");
                content.OpenComponent<RadzenLabel>(2);
                content.AddAttribute(3, "Text", "Υπολογισμένο Ποσό VELVEREN");
                content.AddAttribute(4, "Component", "CalculatedAmount");
                content.AddAttribute(5, "style", "width: 100%");
                content.CloseComponent();
                content.OpenComponent<RadzenLabel>(6);
                content.AddAttribute(7, "style", "display: block; width: 100%");
                content.AddAttribute(8, "Text", offer.CalculatedAmount.ToString("0.00"));
                content.AddAttribute(9, "Name", "CalculatedAmount");
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// A pricelist grid-dropdown bound two-way to activePricelist through Value, ValueChanged
        /// and ValueExpression, followed by the calculate button. Picking a pricelist changes
        /// nothing on the offer until the next calculation or preview copies the Id across.
        /// </summary>
        private void BuildPricelistSelection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDropDownDataGrid<int>>(0);
            builder.AddAttribute(1, "Data", pricelists);
            builder.AddAttribute(2, "TextProperty", "Name");
            builder.AddAttribute(3, "ValueProperty", "Id");
            builder.AddAttribute(4, "AllowFiltering", true);
            builder.AddAttribute(5, "AllowClear", true);
            builder.AddAttribute(6, "ColumnWidth", "350px");
            builder.AddAttribute(7, "Value", activePricelist);
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<int>(this, value => activePricelist = value));
            builder.AddAttribute(9, "ValueExpression", (Expression<Func<int>>)(() => activePricelist));
            builder.AddAttribute(10, "Columns", (RenderFragment)(columns =>
            {
                AddPricelistColumn(columns, 0, "Name", "Ονομασία", "120px");
                AddPricelistColumn(columns, 1, "Description", "Περιγραφή", "200px");
                AddPricelistColumn(columns, 2, "IsTemplate", "Πρότυπο", "100px");
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(11);
            builder.AddAttribute(12, "ButtonStyle", ButtonStyle.Warning);
            builder.AddAttribute(13, "Icon", "calculate");
            builder.AddAttribute(14, "Size", ButtonSize.Medium);
            builder.AddAttribute(15, "Shade", Shade.Lighter);
            builder.AddAttribute(16, "Variant", Variant.Flat);
            // Starts the queued calculation together with the blocking wait dialog.
            builder.AddAttribute(17, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CalculateOfferButtonClick));
            builder.AddAttribute(18, "Text", "Υπολογισμός Προσφοράς");
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one property-bound column to the pricelist dropdown grid inside its own region, so
        /// its inner sequence numbers can repeat across calls.
        /// </summary>
        private static void AddPricelistColumn(RenderTreeBuilder builder, int sequence, string property, string title, string width)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDropDownDataGridColumn>(0);
            builder.AddAttribute(1, "Property", property);
            builder.AddAttribute(2, "Title", title);
            builder.AddAttribute(3, "Width", width);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows the service lines, the offer total from offer.Amount as last set by Recalc, and
        /// the preview button.
        /// </summary>
        private void BuildServices(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-7");
            builder.OpenComponent<RadzenFieldset>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildServiceLines);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "margin-bottom: 1rem");
            builder.AddAttribute(8, "class", "row");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-md-5");
            builder.OpenComponent<RadzenStack>(11);
            builder.AddAttribute(12, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenLabel>(0);
                content.AddAttribute(1, "Text", "Συνόλικό Ποσό Προσφοράς");
                content.AddAttribute(2, "style", "font-weight: bold; width: 100%");
                content.CloseComponent();
                content.OpenComponent<RadzenLabel>(3);
                content.AddAttribute(4, "style", "display: block; width: 100%");
                content.AddAttribute(5, "Text", offer.Amount.ToString("0.00"));
                content.AddAttribute(6, "Name", "Amount");
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-md-2");
            builder.AddAttribute(16, "style", "margin-top: 1rem");
            builder.OpenComponent<RadzenButton>(17);
            builder.AddAttribute(18, "ButtonStyle", ButtonStyle.Warning);
            builder.AddAttribute(19, "Icon", "preview");
            builder.AddAttribute(20, "Size", ButtonSize.Medium);
            builder.AddAttribute(21, "Shade", Shade.Lighter);
            builder.AddAttribute(22, "Variant", Variant.Flat);
            builder.AddAttribute(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ViewOfferButtonClick));
            builder.AddAttribute(24, "Text", "Εμφάνιση Προσφοράς");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// A header row with the add button, followed by one template row per entry in
        /// offer.OfferDetails.Items. The list re-renders from that collection, so adding or
        /// removing items is reflected on the next render.
        /// </summary>
        private void BuildServiceLines(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                AddHeaderText(content, 0, "Υπηρεσία", "300px");
                AddHeaderText(content, 1, "Τιμή", "150px");
                AddHeaderText(content, 2, "Έκπτωση", "150px");
                AddHeaderText(content, 3, "Τελική Τιμή", "150px");

                content.OpenComponent<RadzenButton>(4);
                content.AddAttribute(5, "ButtonStyle", ButtonStyle.Success);
                content.AddAttribute(6, "Icon", "add");
                content.AddAttribute(7, "Size", ButtonSize.Medium);
                content.AddAttribute(8, "Style", "margin-left: 0px; font-weight: bold; width: 50px;");
                content.AddAttribute(9, "Shade", Shade.Lighter);
                content.AddAttribute(10, "Variant", Variant.Flat);
                content.AddAttribute(11, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => AddButtonClick()));
                // Stops the click from bubbling out of the button into the enclosing form markup.
                content.AddEventStopPropagationAttribute(12, "onclick", true);
                content.AddAttribute(13, "Visible", true);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataList<PaymentLineDto>>(3);
            builder.AddAttribute(4, "AllowPaging", false);
            builder.AddAttribute(5, "Data", offer.OfferDetails.Items);
            builder.AddAttribute(6, "Visible", true);
            // Here product is the row's PaymentLineDto and line is the builder for that row, which
            // BuildServiceLine receives in that order.
            builder.AddAttribute(7, "Template", (RenderFragment<PaymentLineDto>)(product => line => BuildServiceLine(line, product)));
            builder.CloseComponent();
        }

        /// <summary>
        /// A bold header cell of fixed width, placed in its own region.
        /// </summary>
        private static void AddHeaderText(RenderTreeBuilder builder, int sequence, string text, string width)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenText>(0);
            builder.AddAttribute(1, "Style", $"margin-left: 20px; margin-top: 8px;  font-weight: bold; width:{width};");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one editable line: a service dropdown, the list price, discount and final price
        /// fields, and a delete button. Every callback captures this row's product object.
        /// </summary>
        private void BuildServiceLine(RenderTreeBuilder builder, PaymentLineDto product)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenDropDown<string>>(0);
                content.AddAttribute(1, "Name", "ServicesCombo");
                content.AddAttribute(2, "TextProperty", "ServiceName");
                content.AddAttribute(3, "ValueProperty", "ServiceCode");
                // Entries used by any line are greyed out, including the one this line already
                // shows, so the same service cannot be picked for two lines.
                content.AddAttribute(4, "DisabledProperty", "Disabled");
                content.AddAttribute(5, "Style", "width:300px;");
                content.AddAttribute(6, "Data", servicesCombo);
                // ServiceCodeChange reads product.ServiceCode, so it depends on the ValueChanged
                // callback below having stored the new code first.
                content.AddAttribute(7, "Change", EventCallback.Factory.Create<object>(this, args => ServiceCodeChange(args, product)));
                content.AddAttribute(8, "Value", product.ServiceCode);
                content.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => product.ServiceCode = value));
                content.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => product.ServiceCode));
                content.CloseComponent();

                // The first field edits the list price (CalculatedAmount) and the third the final
                // price (Amount), and both call AmountChange to recompute the discount. All three
                // fields are locked together when the service has a fixed price, except for
                // VELVEREN.
                AddDecimalField(content, 11, "Amount", 999999, product.CalculatedAmount, value => product.CalculatedAmount = value, () => product.CalculatedAmount, args => AmountChange(args, product), IsServiceSystemDefinedExceptVELVEREN(product));
                AddDecimalField(content, 12, "Discount", 100, product.Discount, value => product.Discount = value, () => product.Discount, args => DiscountChange(args, product), IsServiceSystemDefinedExceptVELVEREN(product));
                AddDecimalField(content, 13, "FinalAmount", 999999, product.Amount, value => product.Amount = value, () => product.Amount, args => AmountChange(args, product), IsServiceSystemDefinedExceptVELVEREN(product));

                content.OpenComponent<RadzenButton>(14);
                content.AddAttribute(15, "ButtonStyle", ButtonStyle.Success);
                content.AddAttribute(16, "Icon", "delete");
                content.AddAttribute(17, "Size", ButtonSize.Medium);
                content.AddAttribute(18, "Style", "width: 50px;");
                content.AddAttribute(19, "Shade", Shade.Lighter);
                content.AddAttribute(20, "Variant", Variant.Flat);
                content.AddAttribute(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, product)));
                content.AddEventStopPropagationAttribute(22, "onclick", true);
                content.AddAttribute(23, "Visible", true);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a numeric input in its own region with a range of 0 to max, a step of 1 and two
        /// decimals. The user's value is written back through valueChanged, and the change handler
        /// then runs. The callers use a max of 999999 for amounts and 100 for the discount percent.
        /// </summary>
        private void AddDecimalField(RenderTreeBuilder builder, int sequence, string name, decimal max, decimal value, Action<decimal> valueChanged, Expression<Func<decimal>> valueExpression, Func<decimal, Task> change, bool disabled)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenNumeric<decimal>>(0);
            builder.AddAttribute(1, "TextAlign", TextAlign.Right);
            builder.AddAttribute(2, "Min", (decimal?)0);
            builder.AddAttribute(3, "Max", (decimal?)max);
            builder.AddAttribute(4, "Style", "width: 150px;");
            builder.AddAttribute(5, "Placeholder", "0.0");
            builder.AddAttribute(6, "Step", "1");
            builder.AddAttribute(7, "Format", "0.00");
            builder.AddAttribute(8, "Name", name);
            builder.AddAttribute(9, "Change", EventCallback.Factory.Create(this, change));
            builder.AddAttribute(10, "Disabled", disabled);
            builder.AddAttribute(11, "Value", value);
            // ValueChanged writes the new value back onto the line, and the Change handler then
            // reads it from the line rather than from its argument.
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create(this, valueChanged));
            builder.AddAttribute(13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private async Task ShowInlineDialog()
        {
            await DialogService.OpenAsync("Simple Dialog", ds => (RenderFragment)(builder =>
            {
                builder.OpenComponent<RadzenStack>(0);
                builder.AddAttribute(1, "Gap", "1.5rem");
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(outer =>
                {
                    outer.OpenComponent<RadzenStack>(0);
                    outer.AddAttribute(1, "Orientation", Orientation.Horizontal);
                    outer.AddAttribute(2, "Gap", "0.5rem");
                    outer.AddAttribute(3, "AlignItems", AlignItems.Center);
                    outer.AddAttribute(4, "JustifyContent", JustifyContent.SpaceBetween);
                    outer.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenStack>(0);
                        row.AddAttribute(1, "Orientation", Orientation.Horizontal);
                        row.AddAttribute(2, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<RadzenButton>(0);
                            buttons.AddAttribute(1, "Text", "Ok");
                            buttons.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(true)));
                            buttons.AddAttribute(3, "Style", "width: 80px;");
                            buttons.CloseComponent();

                            buttons.OpenComponent<RadzenButton>(4);
                            buttons.AddAttribute(5, "Text", "Cancel");
                            buttons.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(false)));
                            buttons.AddAttribute(7, "ButtonStyle", ButtonStyle.Light);
                            buttons.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenButton>(3);
                        row.AddAttribute(4, "Text", "Refresh");
                        row.AddAttribute(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
                        row.AddAttribute(6, "ButtonStyle", ButtonStyle.Light);
                        row.CloseComponent();
                    }));
                    outer.CloseComponent();
                }));
                builder.CloseComponent();
            }));
        }

        protected async Task CalculateOfferButtonClick(MouseEventArgs args)
        {
            // The calculation is queued before the waiting dialog opens, so its
            // DialogService.Close(null) closes that dialog once the offer is calculated and the
            // VELVEREN line is added or updated. The queued task is not awaited: the method goes
            // straight on to open the dialog, and the dialog's await returns when that Close call
            // runs.
            this.InvokeAsync(async () => {
                await CalculateOffer();
                await AddOrUpdateVelverenOffer();

                DialogService.Close(null);
            });

            await CalculateOfferDialog();
        }

        /// <summary>
        /// Opens a waiting dialog and awaits it until DialogService.Close is called. Escape is
        /// disabled and the title bar is hidden, so the queued calculation's Close call is what
        /// normally ends the wait.
        /// </summary>
        private async Task CalculateOfferDialog()
        {
            await DialogService.OpenAsync("", ds => (RenderFragment)(builder =>
            {
                builder.OpenComponent<RadzenStack>(0);
                builder.AddAttribute(1, "AlignItems", AlignItems.Center);
                builder.AddAttribute(2, "Gap", "2rem");
                builder.AddAttribute(3, "Class", "rz-p-12");
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<RadzenImage>(0);
                    content.AddAttribute(1, "Path", "images/waiting.png");
                    content.AddAttribute(2, "Style", "width: 200px;");
                    content.CloseComponent();

                    content.OpenComponent<RadzenText>(3);
                    content.AddAttribute(4, "TextStyle", TextStyle.H6);
                    content.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Υπολογισμός. Παρακαλώ περιμένετε...")));
                    content.CloseComponent();
                }));
                builder.CloseComponent();
            }),
                    new DialogOptions { ShowTitle = false, Style = "min-height:auto;min-width:auto;width:auto", CloseDialogOnEsc = false });

           
        }
        /// <summary>
        /// Used only by PrintHtml to print the preview markup.
        /// </summary>
        [Inject]
        private IPrintingService PrintingService { get; set; }
        /// <summary>
        /// Needs the same nonzero PricelistId and UserId as saving, so a preview is possible only
        /// after a calculation. The HTML is fetched first and stored, then the dialog opens to show
        /// it.
        /// </summary>
        protected async Task ViewOfferButtonClick(MouseEventArgs args)
        {
            if (offer != null && offer.PricelistId != 0 && offer.UserId != 0)
            {
                // Stored in a field because the dialog's render fragment and its print button both
                // read offerMarkup, not a local value.
                this.offerMarkup = await ViewOffer();
                await PrintOfferDialog();
            }
            else
            {
                await DialogService.Alert("Πρέπει να υπολογιστεί πρώτα η προσφορά", "Λάθος", new AlertOptions() { OkButtonText = "OK" });
            }
        }

        /// <summary>
        /// The last preview HTML returned by ViewOffer, or its fallback error paragraph. It is
        /// shown inside the preview dialog and passed to PrintHtml.
        /// </summary>
        MarkupString offerMarkup;


        /// <summary>
        /// Shows the stored markup inside a div with id html-content, with print and cancel buttons
        /// below it. Print sends the same markup to the printing service and closes the dialog with
        /// true, while cancel closes it with false. Escape is disabled, so one of the buttons has
        /// to close it.
        /// </summary>
        private async Task PrintOfferDialog()
        {
            await DialogService.OpenAsync("", ds => (RenderFragment)(builder =>
            {
                builder.OpenComponent<RadzenStack>(0);
                builder.AddAttribute(1, "AlignItems", AlignItems.Center);
                builder.AddAttribute(2, "Gap", "2rem");
                builder.AddAttribute(3, "Class", "rz-p-12");
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "id", "html-content");
                    content.AddContent(2, offerMarkup);
                    content.CloseElement();
                    content.AddMarkupContent(3, "<p></p>");

                    content.OpenComponent<RadzenStack>(4);
                    content.AddAttribute(5, "Orientation", Orientation.Horizontal);
                    content.AddAttribute(6, "Gap", "0.5rem");
                    content.AddAttribute(7, "AlignItems", AlignItems.Center);
                    content.AddAttribute(8, "JustifyContent", JustifyContent.SpaceBetween);
                    content.AddAttribute(9, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenStack>(0);
                        row.AddAttribute(1, "Orientation", Orientation.Horizontal);
                        row.AddAttribute(2, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<RadzenButton>(0);
                            buttons.AddAttribute(1, "Text", "Εκτυπωση");
                            buttons.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PrintHtml(offerMarkup); ds.Close(true); }));
                            buttons.AddAttribute(3, "Style", "width: 140px;");
                            buttons.CloseComponent();

                            buttons.OpenComponent<RadzenButton>(4);
                            buttons.AddAttribute(5, "Text", "Ακυρο");
                            buttons.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(false)));
                            buttons.AddAttribute(7, "ButtonStyle", ButtonStyle.Light);
                            buttons.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                builder.CloseComponent();
            }),
                    new DialogOptions { ShowTitle = false, Style = "min-height:auto;min-width:auto;width:auto", CloseDialogOnEsc = false });
        }

        private void PrintHtml(MarkupString offerMarkup)
        {


            // PrintType.RawHtml makes the service print the string as HTML rather than from an
            // element or file path.
            PrintingService.Print(offerMarkup.Value, true, PrintType.RawHtml);
        }
    }
}
