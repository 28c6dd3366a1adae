/*
 * Renders and runs an edit form for one pricelist, built with RenderTreeBuilder calls instead of
 * Razor markup. On initialization it records whether the user holds either admin role, parses the
 * route's PriceListId and loads the pricelist through IPricelistHttpRepository. The form stays
 * hidden until that load gives a non-null model. Each input is bound two-way to a member of
 * pricelist or its BillingInfo through helpers that take a base sequence number and add fixed
 * offsets. Two switches share the UsePercent/UsePercentNot pair, which OnChange keeps opposite and
 * copies into BillingInfo.Rights.UsePercent, and Submit sends the edited model back.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.Tokens;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Billing.Client.Components;
using Billing.Client.Helpers;
using Billing.Client.HttpRepository;
using System.Linq.Expressions;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Billing.Client.Shared;
using Blazored.LocalStorage;

namespace Billing.Client.Pages.Pricelist
{
    /// <summary>
    /// The page needs the Viewer role to open at all. The Save button is further limited by
    /// UserIsAdmin and UserIsKYDAdmin, so a user with only the Viewer role sees the form but gets
    /// no Save button.
    /// </summary>
    [Authorize(Roles = "Viewer")]
    [Route("/pricelist-edit/{PriceListId}")]
    public class EditPricelist : ComponentBase, IDisposable
    {
        private EventConsole console;
        /// <summary>
        /// Drives the danger alert in BuildRenderTree. Only Submit's catch block sets it, and
        /// nothing here resets it, so once shown the alert stays for the life of the component.
        /// </summary>
        protected bool errorVisible = false;

        [CascadingParameter]
        public Task<AuthenticationState> AuthState { get; set; }

        /// <summary>
        /// Filled from the /pricelist-edit/{PriceListId} route segment. OnInitializedAsync parses
        /// it with int.Parse, so a non-numeric value throws FormatException before anything loads.
        /// </summary>
        [Parameter]
        public string PriceListId { get; set; }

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
        public IPricelistHttpRepository PricelistRepo { get; set; }

        /// <summary>
        /// Stays null until OnInitializedAsync finishes, and remains null if the repository returns
        /// none. Every binding lambda in BuildForm reads it directly.
        /// </summary>
        protected PriceListModel pricelist;

        /// <summary>
        /// UsePercent and UsePercentNot always hold opposite values. UsePercent backs the
        /// rights-percent switch and UsePercentNot backs the table-based switch. OnChange keeps
        /// them apart and writes UsePercent into the model.
        /// </summary>
        private bool UsePercent = false;

        private bool UsePercentNot = false;
        /// <summary>
        /// Both flags are set once during initialization, and either one is enough to show the Save
        /// button.
        /// </summary>
        protected bool UserIsAdmin;
        protected bool UserIsKYDAdmin;

        /// <summary>
        /// Blazor calls this after OnInitialized. The first render can happen while the repository
        /// call is still awaited, which is why the form's Visible depends on pricelist being
        /// non-null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {

            if (await AuthHelper.IsAuthenticatedAsAdmin(AuthState))
            {
                UserIsAdmin = true;
            }

            if (await AuthHelper.IsAuthenticatedAsRole(AuthState, UserAuthHelper.KYDAdminRole))
            {
                UserIsKYDAdmin = true;
            }

            int pId = int.Parse(PriceListId);
            // GetPricelist can yield null, which the checks below allow for. In that case only the
            // style, title and alert are shown.
            pricelist = await PricelistRepo.GetPricelist(pId);

            // A pricelist loaded without a Documents block gets an empty BillingOptionalItem. This
            // gives the attached-documents fieldset an object whose IsEnabled, IsUnitValue and
            // Items it can bind.
            if (pricelist != null && pricelist.BillingInfo.Documents == null)
            {
                pricelist.BillingInfo.Documents = new BillingOptionalItem();
            }

            if (pricelist != null)
            {
                // Seeds the switch pair from the stored flag. For example, a stored true turns the
                // rights-percent switch on and the table switch off.
                UsePercent = pricelist.BillingInfo.Rights.UsePercent;
                UsePercentNot = !pricelist.BillingInfo.Rights.UsePercent;
            }

        }

        protected override void OnInitialized()
        {
            // Subscribes to navigation events for the component's lifetime. The explicit
            // IDisposable.Dispose below removes the handler, so the NavigationManager event no
            // longer holds a reference to this component.
            NavigationManager.LocationChanged += LocationChanged;

            base.OnInitialized();
        }

        private void LocationChanged(object sender, LocationChangedEventArgs e)
        {
        }

        void IDisposable.Dispose()
        {
            NavigationManager.LocationChanged -= LocationChanged;
        }


        /// <summary>
        /// Handles the Change event of every switch built by RenderSwitch, keyed by the switch's
        /// name. Turning "SwitchPinaka" on (true) gives UsePercent false and UsePercentNot true,
        /// and turning "SwitchDikaiomata" on gives UsePercent true and UsePercentNot false. Any
        /// other name leaves both flags as they are, but UsePercent is still written back to the
        /// model.
        /// </summary>
        private void OnChange(bool? value, string name)
        {
            switch (name)
            {
                case "SwitchPinaka":
                    // value.Value needs a non-null argument. RenderSwitch always passes a plain
                    // bool, so it is never null from there.
                    UsePercent = !value.Value;
                    UsePercentNot = !UsePercent;
                    break;

                case "SwitchDikaiomata":
                    UsePercent = value.Value;
                    UsePercentNot = !UsePercent;
                    break;
            }

            // Skips the model write when no pricelist was loaded.
            if (pricelist != null)
            {
                pricelist.BillingInfo.Rights.UsePercent = UsePercent;
            }

        }

        private void Cancel()
        {
            // Returns to the list page without calling the repository, so edits held in pricelist
            // are not sent.
            NavigationManager.NavigateTo($"/pricelists");
        }

        /// <summary>
        /// Sends the whole edited model in one call. A success status leaves for the list page, and
        /// any other status shows an error notification carrying the response's reason phrase while
        /// keeping the form open. An exception instead sets errorVisible, which the alert shows on
        /// the re-render that follows the handled click.
        /// </summary>
        protected async Task Submit()
        {
            try
            {

                var result = await PricelistRepo.UpdatePricelist(pricelist);

                if (result.IsSuccessStatusCode)
                {
                    NavigationManager.NavigateTo($"/pricelists");
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage()
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = "Error",
                        Detail = result.ReasonPhrase,
                    });
                }

            }
            catch (Exception ex)
            {
                errorVisible = true;
            }
        }

        /// <summary>
        /// Both tooltip helpers open a Radzen tooltip on a hovered element and are passed to
        /// RenderCheckBox as its mouseEnter callback, which supplies the checkbox's
        /// ElementReference. This text tells the user that ticking the box leaves community grazing
        /// land out of the final calculation.
        /// </summary>
        private void CommunityTooltip(ElementReference elementReference, TooltipOptions options = null) => tooltipService.Open(elementReference, "Επιλέξτε για να μην συμπεριληφθούν οι κοινοτικοί βοσκότοποι στον τελικό υπολογισμό.", options);

        /// <summary>
        /// This text tells the user that ticking the box uses a single unit price instead of a
        /// price range in the calculation.
        /// </summary>
        private void UnitPriceTooltip(ElementReference elementReference, TooltipOptions options = null) => tooltipService.Open(elementReference, "Επιλέξτε για να χρησιμοποιηθεί μοναδιαία τιμή αντί για εύρος τιμών στον υπολογισμό.", options);

        /// <summary>
        /// Injected separately from the TooltipService property above. The two tooltip helpers call
        /// this property.
        /// </summary>
        [Inject]
        private TooltipService tooltipService { get; set; }


        /// <summary>
        /// Writes the changed string to the console output. It is a separate overload from the
        /// switch handler and is chosen by its single string parameter.
        /// </summary>
        private void OnChange(string value)
        {
            Console.WriteLine("Value changed to " + value);
        }

        /// <summary>
        /// Builds the page from a style block, the page title, a danger alert bound to
        /// errorVisible, and the template form whose content is BuildForm. The sequence numbers are
        /// literals that stay the same on every render, which lets Blazor's diff match frames
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style block is emitted as raw markup into the document. Its rules therefore
            // apply to every form row, popup and Radzen button on the page, not only to this form.
            builder.AddMarkupContent(0, "<style>\r\n    form .row {\r\n        margin-bottom: 16px;\r\n    }\r\n\r\n    form .popup {\r\n        width: 70%;\r\n    }\r\n\r\n    .rz-button {\r\n        text-transform: none;\r\n    }\r\n</style>\r\n");

            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(3, "Διόρθωση Τιμοκατάλογου")));
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-md-40");

            builder.OpenComponent<RadzenAlert>(7);
            builder.AddAttribute(8, "Shade", Shade.Darker);
            builder.AddAttribute(9, "Variant", Variant.Flat);
            builder.AddAttribute(10, "Size", AlertSize.Small);
            builder.AddAttribute(11, "AlertStyle", AlertStyle.Danger);
            // Reads errorVisible at render time, so the alert appears only on a render after
            // Submit has caught an exception.
            builder.AddAttribute(12, "Visible", errorVisible);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(alert => alert.AddContent(14, "Λάθος Αποθήκευσης Τιμοκαταλόγου")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenTemplateForm<PriceListModel>>(16);
            builder.AddAttribute(17, "Data", pricelist);
            // Hides the form until a pricelist is loaded, because the content built by BuildForm
            // dereferences pricelist and its BillingInfo.
            builder.AddAttribute(18, "Visible", pricelist != null);
            // The lambda ignores the EditContext and returns the BuildForm method group as a
            // RenderFragment. The form's content is therefore rebuilt from the current pricelist
            // each time it renders.
            builder.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => BuildForm));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Lays out, top to bottom: the name, description and active-flag rows; the template switch
        /// for administrators; the cost, rights and other-options fieldsets; the measures and
        /// attached-documents groups; and the button bar. It opens four divs (container, col-md-20
        /// column and two button wrappers) and closes all four at the end, so new blocks must sit
        /// between those calls.
        /// </summary>
        private void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "container-lg");

            // Each row helper uses its base through base+11, so the bases 22, 40 and 59 do not
            // overlap. The inner fields start again at 0 because each RenderFragment writes
            // through its own builder.
            RenderFormRow(builder, 22, "Ονομασία", null,
                field => RenderTextBox(field, 0, "Name", pricelist.Name, value => pricelist.Name = value, () => pricelist.Name));
            RenderFormRow(builder, 40, "Περιγραφή", "desc",
                field => RenderTextBox(field, 0, "desc", pricelist.Description, value => pricelist.Description = value, () => pricelist.Description));
            // Switches built by RenderSwitch also fire OnChange with their name.
            // "SwitchActivePricelist" and "SwitchTemplatePricelist" match no case there, so only
            // their own setters change the model.
            RenderFormRow(builder, 59, "Ενεργός Τιμοκατάλογος", "desc",
                field => RenderSwitch(field, 0, "SwitchActivePricelist", pricelist.IsActive, value => pricelist.IsActive = value, () => pricelist.IsActive));

            // AuthorizeView shows the template switch only to users in the Administrator role. The
            // Authorized fragment receives the AuthenticationState but does not use it.
            builder.OpenComponent<AuthorizeView>(77);
            builder.AddAttribute(78, "Roles", "Administrator");
            builder.AddAttribute(79, "Authorized", (RenderFragment<AuthenticationState>)(state => admin =>
                RenderFormRow(admin, 80, "Πρότυπος Τιμοκατάλογος", "desc",
                    field => RenderSwitch(field, 0, "SwitchTemplatePricelist", pricelist.IsTemplate, value => pricelist.IsTemplate = value, () => pricelist.IsTemplate))));
            builder.CloseComponent();

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "col-md-20");

            RenderFieldset(builder, 100, "Ανώτερα και κατώτερα όρια", BuildCostLimits);
            RenderFieldset(builder, 196, "Με βάση τα δικαιώματα", BuildRights);
            RenderFieldset(builder, 252, "Λοιπές επιλογές Τιμολόγησης", BuildOtherOptions);

            // The measures and documents groups reuse the same checkbox Name values. Each checkbox
            // is still bound through its own lambdas, so each writes only its own member.
            RenderFieldset(builder, 505, "Παρεμβάσεις Αγροτικής Ανάπτυξης", measures =>
                RenderOptionGroup(measures, 508, "row", options =>
                {
                    RenderCheckBox(options, 517, "DocumentsSumEnabled", pricelist.BillingInfo.Measures.IsEnabled,
                        value => pricelist.BillingInfo.Measures.IsEnabled = value, () => pricelist.BillingInfo.Measures.IsEnabled);
                    RenderLabel(options, 523, "Ανά Παρέμβαση Αγροτικής Ανάπτυξης");
                    RenderCheckBox(options, 526, "DocumentsSumEnabledUnit", pricelist.BillingInfo.Measures.IsUnitValue,
                        value => pricelist.BillingInfo.Measures.IsUnitValue = value, () => pricelist.BillingInfo.Measures.IsUnitValue);
                    RenderLabel(options, 532, "Μοναδιάια Τιμή ή Εύρος Παρεμβάσεων");
                }, pricelist.BillingInfo.Measures.Items, true));

            // Documents is non-null here because OnInitializedAsync supplies an empty one when the
            // loaded pricelist has none.
            RenderFieldset(builder, 541, "Επισυναπτόμενα Έγγραφα", documents =>
                RenderOptionGroup(documents, 544, "row", options =>
                {
                    RenderCheckBox(options, 553, "DocumentsSumEnabled", pricelist.BillingInfo.Documents.IsEnabled,
                        value => pricelist.BillingInfo.Documents.IsEnabled = value, () => pricelist.BillingInfo.Documents.IsEnabled);
                    RenderLabel(options, 559, "Ανά συνδεδεμένο");
                    RenderCheckBox(options, 562, "DocumentsSumEnabledUnit", pricelist.BillingInfo.Documents.IsUnitValue,
                        value => pricelist.BillingInfo.Documents.IsUnitValue = value, () => pricelist.BillingInfo.Documents.IsUnitValue);
                    RenderLabel(options, 568, "Μοναδιάια Τιμή ή Εύρος Εγγράφων");
                }, pricelist.BillingInfo.Documents.Items, true));

            builder.OpenElement(577, "div");
            builder.AddAttribute(578, "class", "row justify-content-center");
            builder.OpenElement(579, "div");
            builder.AddAttribute(580, "class", "col-md-12 d-flex align-items-end justify-content-center");
            builder.AddAttribute(581, "style", "margin-top: 16px;");

            builder.OpenComponent<RadzenButton>(582);
            builder.AddAttribute(583, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(584, "Icon", "save");
            builder.AddAttribute(585, "Text", "Αποθήκευση");
            // Click calls Submit directly. The EventCallback is created with this component as its
            // receiver, so the page re-renders once Submit completes.
            builder.AddAttribute(586, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            // Hidden unless the user was found to be an admin or KYD admin during initialization.
            builder.AddAttribute(587, "Visible", UserIsAdmin || UserIsKYDAdmin);
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(589);
            builder.AddAttribute(590, "ButtonStyle", ButtonStyle.Light);
            builder.AddAttribute(591, "Icon", "cancel");
            builder.AddAttribute(592, "style", "display: inline-block; margin-left: 10px;");
            builder.AddAttribute(593, "Text", "Άκυρο");
            builder.AddAttribute(594, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds three rows of the same shape for basic, minimum and maximum cost. Each row has a
        /// checkbox that turns the limit on and a two-decimal numeric input; for example, a stored
        /// 1500 is shown as "1500.00".
        /// </summary>
        private void BuildCostLimits(RenderTreeBuilder builder)
        {
            // Shared upper bound for all three inputs. RenderNumeric passes it as Max and fixes
            // Min at 0, so accepted values run from 0 to 9999999.
            int maxCost = 9999999;

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "row");
            RenderStackColumn(builder, 105, "align-items-center d-flex col-md-3", options =>
            {
                RenderCheckBox(options, 110, "BasicCost", pricelist.BillingInfo.Cost.UseBasicCost,
                    value => pricelist.BillingInfo.Cost.UseBasicCost = value, () => pricelist.BillingInfo.Cost.UseBasicCost);
                RenderLabel(options, 116, "Πάγιο Κόστος");
            });
            RenderNumeric(builder, 119, "col-md-3", "BasicCost", "300", "width: 50%;", maxCost, "0.00",
                pricelist.BillingInfo.Cost.BasicCost, value => pricelist.BillingInfo.Cost.BasicCost = value, () => pricelist.BillingInfo.Cost.BasicCost);
            builder.CloseElement();

            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "row");
            RenderStackColumn(builder, 136, "align-items-center d-flex col-md-3", options =>
            {
                RenderCheckBox(options, 141, "MinCost", pricelist.BillingInfo.Cost.UseMinCost,
                    value => pricelist.BillingInfo.Cost.UseMinCost = value, () => pricelist.BillingInfo.Cost.UseMinCost);
                RenderLabel(options, 147, "Ελάχιστο Κόστος");
            });
            RenderNumeric(builder, 150, "col-md-3", "MinCost", "300", "width: 50%;", maxCost, "0.00",
                pricelist.BillingInfo.Cost.MinCost, value => pricelist.BillingInfo.Cost.MinCost = value, () => pricelist.BillingInfo.Cost.MinCost);
            builder.CloseElement();

            builder.OpenElement(165, "div");
            builder.AddAttribute(166, "class", "row");
            RenderStackColumn(builder, 167, "align-items-center d-flex col-md-3", options =>
            {
                RenderCheckBox(options, 172, "MaxCost", pricelist.BillingInfo.Cost.UseMaxCost,
                    value => pricelist.BillingInfo.Cost.UseMaxCost = value, () => pricelist.BillingInfo.Cost.UseMaxCost);
                RenderLabel(options, 178, "Μέγιστο Κόστος");
            });
            RenderNumeric(builder, 181, "col-md-3", "MaxCost", "300", "width: 50%;", maxCost, "0.00",
                pricelist.BillingInfo.Cost.MaxCost, value => pricelist.BillingInfo.Cost.MaxCost = value, () => pricelist.BillingInfo.Cost.MaxCost);
            builder.CloseElement();
        }

        /// <summary>
        /// Offers two ways to price rights: the "SwitchDikaiomata" switch bound to UsePercent with
        /// a percent input, and the "SwitchPinaka" switch bound to UsePercentNot above the CardCost
        /// table of Rights.Items. Each switch's own setter and OnChange give the same result, so
        /// the order of the two callbacks does not matter. Turning "SwitchPinaka" on sets
        /// UsePercentNot true through its setter, and OnChange again makes UsePercent false and
        /// UsePercentNot true.
        /// </summary>
        private void BuildRights(RenderTreeBuilder builder)
        {
            // Caps the rights percentage at 20. The format "0.00'%'" writes a literal percent sign
            // without scaling the number, so a stored 12.5 is shown as "12.50%" rather than being
            // multiplied by 100.
            int maxPercent = 20;

            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "row");
            RenderStackColumn(builder, 201, "align-items-center d-flex col-md-3", options =>
            {
                RenderSwitch(options, 206, "SwitchDikaiomata", UsePercent, value => UsePercent = value, () => UsePercent);
                RenderLabel(options, 212, "Ποσοστό δικαιωμάτων");
            });
            RenderNumeric(builder, 215, "col-md-3", "DikaiomataPososto", "300", "width: 50%;", maxPercent, "0.00'%'",
                pricelist.BillingInfo.Rights.Percent, value => pricelist.BillingInfo.Rights.Percent = value, () => pricelist.BillingInfo.Rights.Percent);
            builder.CloseElement();

            RenderStackRow(builder, 230, options =>
            {
                RenderSwitch(options, 237, "SwitchPinaka", UsePercentNot, value => UsePercentNot = value, () => UsePercentNot);
                RenderLabel(options, 243, "Βάση Πίνακα");
            });

            RenderCardCostRow(builder, 246, pricelist.BillingInfo.Rights.Items, true);
        }

        /// <summary>
        /// Nests two fieldsets, geospatial data and livestock, inside the other-billing-options
        /// fieldset.
        /// </summary>
        private void BuildOtherOptions(RenderTreeBuilder builder)
        {
            RenderFieldset(builder, 255, "Γεωχωρικά Δεδομένα", BuildGeoSpatial);
            RenderFieldset(builder, 382, "Ζωικό Κεφάλαιο", BuildLiveStock);
        }

        /// <summary>
        /// Builds three tabs, each an option group of checkboxes over a CardCost table: field count
        /// with useDecimal false, total hectares with decimals, and stables with useDecimal false.
        /// The first tab starts selected. The community-grazing checkbox in the first two tabs is
        /// bound to the same GeoSpatial.CommunityField, so ticking it in one tab shows it ticked in
        /// the other.
        /// </summary>
        private void BuildGeoSpatial(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTabs>(258);
            builder.AddAttribute(259, "SelectedIndex", 0);
            builder.AddAttribute(260, "Style", "text-transform: none");
            builder.AddAttribute(261, "Tabs", (RenderFragment)(tabs =>
            {
                RenderTab(tabs, 262, "αγροτεμαχια", tab =>
                    RenderOptionGroup(tab, 265, "container-fluid", options =>
                    {
                        RenderCheckBox(options, 274, "FieldsEnabled", pricelist.BillingInfo.GeoSpatial.FieldCount.IsEnabled,
                            value => pricelist.BillingInfo.GeoSpatial.FieldCount.IsEnabled = value, () => pricelist.BillingInfo.GeoSpatial.FieldCount.IsEnabled);
                        RenderLabel(options, 280, "Πλήθος Αγροτεμαχίων");
                        // Hovering this checkbox opens the unit-price tooltip for its element.
                        RenderCheckBox(options, 283, "FieldsSumEnabledUnit", pricelist.BillingInfo.GeoSpatial.FieldCount.IsUnitValue,
                            value => pricelist.BillingInfo.GeoSpatial.FieldCount.IsUnitValue = value, () => pricelist.BillingInfo.GeoSpatial.FieldCount.IsUnitValue,
                            args => UnitPriceTooltip(args));
                        RenderLabel(options, 290, "Μοναδιαία Τιμή ή Εύρος Αγροτεμαχίων");
                        RenderCheckBox(options, 293, "FieldsEnabled", pricelist.BillingInfo.GeoSpatial.CommunityField,
                            value => pricelist.BillingInfo.GeoSpatial.CommunityField = value, () => pricelist.BillingInfo.GeoSpatial.CommunityField,
                            args => CommunityTooltip(args));
                        RenderLabel(options, 300, "Kοινοτικοί Βοσκότοποι");
                    }, pricelist.BillingInfo.GeoSpatial.FieldCount.Items, false));

                RenderTab(tabs, 309, "εκτάρια", tab =>
                    RenderOptionGroup(tab, 312, "container-fluid", options =>
                    {
                        RenderCheckBox(options, 321, "FieldsSumEnabled", pricelist.BillingInfo.GeoSpatial.FieldsSize.IsEnabled,
                            value => pricelist.BillingInfo.GeoSpatial.FieldsSize.IsEnabled = value, () => pricelist.BillingInfo.GeoSpatial.FieldsSize.IsEnabled);
                        RenderLabel(options, 327, "Άθροισμα Εκταρίων (ha)");
                        RenderCheckBox(options, 330, "FieldsSumEnabledUnit", pricelist.BillingInfo.GeoSpatial.FieldsSize.IsUnitValue,
                            value => pricelist.BillingInfo.GeoSpatial.FieldsSize.IsUnitValue = value, () => pricelist.BillingInfo.GeoSpatial.FieldsSize.IsUnitValue);
                        RenderLabel(options, 336, "Μοναδιάια Τιμή ή Εύρος Εκταρίων");
                        RenderCheckBox(options, 339, "FieldsEnabled", pricelist.BillingInfo.GeoSpatial.CommunityField,
                            value => pricelist.BillingInfo.GeoSpatial.CommunityField = value, () => pricelist.BillingInfo.GeoSpatial.CommunityField,
                            args => CommunityTooltip(args));
                        RenderLabel(options, 346, "Kοινοτικοί Βοσκότοποι");
                    }, pricelist.BillingInfo.GeoSpatial.FieldsSize.Items, true));

                RenderTab(tabs, 355, "σταβλοι", tab =>
                    RenderOptionGroup(tab, 358, "container-fluid", options =>
                    {
                        RenderCheckBox(options, 367, "MinCost", pricelist.BillingInfo.GeoSpatial.Stables.IsEnabled,
                            value => pricelist.BillingInfo.GeoSpatial.Stables.IsEnabled = value, () => pricelist.BillingInfo.GeoSpatial.Stables.IsEnabled);
                        RenderLabel(options, 373, "Σταβλικές εγκαταστάσεις");
                    }, pricelist.BillingInfo.GeoSpatial.Stables.Items, false));
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the livestock options. First comes an amount for animals without MMZ: a checkbox
        /// plus an input capped at maxValue, with no Width set. Then come three CardCost tables:
        /// MMZ-based, cattle and Aigoprovata. The last two each have a unit-price checkbox that
        /// shows the unit-price tooltip on hover.
        /// </summary>
        private void BuildLiveStock(RenderTreeBuilder builder)
        {
            int maxValue = 999999;

            builder.OpenElement(385, "div");
            builder.AddAttribute(386, "class", "row");
            RenderStackColumn(builder, 387, "align-items-center d-flex col-md-3", options =>
            {
                RenderCheckBox(options, 392, "UseMMZ", pricelist.BillingInfo.LiveStock.UseWithoutMMZ,
                    value => pricelist.BillingInfo.LiveStock.UseWithoutMMZ = value, () => pricelist.BillingInfo.LiveStock.UseWithoutMMZ);
                RenderLabel(options, 398, "Ζωικό Κεφάλαιο χωρίς ΜΜΖ (κυψέλες, όρνιθες κλπ.)", "TextAlign.Left");
            });
            // Passes null as width, so RenderNumeric adds no Width attribute and the 90% style
            // alone sizes the input.
            RenderNumeric(builder, 402, "col-md-2", "NonMMZ", null, "width: 90%;", maxValue, "0.00",
                pricelist.BillingInfo.LiveStock.WithoutMMZValue, value => pricelist.BillingInfo.LiveStock.WithoutMMZValue = value, () => pricelist.BillingInfo.LiveStock.WithoutMMZValue);
            builder.CloseElement();

            RenderStackRow(builder, 416, options =>
            {
                RenderCheckBox(options, 423, "MMZEnabled", pricelist.BillingInfo.LiveStock.IsEnabled,
                    value => pricelist.BillingInfo.LiveStock.IsEnabled = value, () => pricelist.BillingInfo.LiveStock.IsEnabled);
                RenderLabel(options, 429, "Με βάση τα ΜΜΖ", "TextAlign.Left");
            });

            RenderCardCostRow(builder, 433, pricelist.BillingInfo.LiveStock.Items, true);

            RenderStackRow(builder, 439, options =>
            {
                RenderCheckBox(options, 446, "CattleCount", pricelist.BillingInfo.LiveStock.WithCattle,
                    value => pricelist.BillingInfo.LiveStock.WithCattle = value, () => pricelist.BillingInfo.LiveStock.WithCattle);
                RenderLabel(options, 452, "Με βάση τις Αγελάδες", "TextAlign.Left");
                RenderCheckBox(options, 456, "FieldsSumEnabledUnit", pricelist.BillingInfo.LiveStock.CattleIsUnitValue,
                    value => pricelist.BillingInfo.LiveStock.CattleIsUnitValue = value, () => pricelist.BillingInfo.LiveStock.CattleIsUnitValue,
                    args => UnitPriceTooltip(args));
                RenderLabel(options, 463, "Μοναδιαία Τιμή ή Εύρος Αγελάδων");
            });

            RenderCardCostRow(builder, 466, pricelist.BillingInfo.LiveStock.CattleItems, true);

            RenderStackRow(builder, 472, options =>
            {
                RenderCheckBox(options, 479, "MMZEnabled", pricelist.BillingInfo.LiveStock.WithAigoprovata,
                    value => pricelist.BillingInfo.LiveStock.WithAigoprovata = value, () => pricelist.BillingInfo.LiveStock.WithAigoprovata);
                RenderLabel(options, 485, "Με βάση τα Αιγοπρόβατα", "TextAlign.Left");
                RenderCheckBox(options, 489, "FieldsSumEnabledUnit", pricelist.BillingInfo.LiveStock.AigoprovataIsUnitValue,
                    value => pricelist.BillingInfo.LiveStock.AigoprovataIsUnitValue = value, () => pricelist.BillingInfo.LiveStock.AigoprovataIsUnitValue,
                    args => UnitPriceTooltip(args));
                RenderLabel(options, 496, "Μοναδιαία Τιμή ή Εύρος Αιγοπροβάτων");
            });

            RenderCardCostRow(builder, 499, pricelist.BillingInfo.LiveStock.AigoprovataItems, true);
        }

        /// <summary>
        /// Builds one label-and-field row: a col-md-3 column with a RadzenLabel and a col-md-5
        /// column holding the field fragment. Offsets run from sequence to sequence+11, so callers
        /// space their bases at least 12 apart. sequence+7 is skipped when component is null, which
        /// leaves the other offsets unchanged.
        /// </summary>
        private static void RenderFormRow(RenderTreeBuilder builder, int sequence, string label, string component, RenderFragment field)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(sequence + 2, "class", "row");

            builder.OpenElement(sequence + 3, "div");
            builder.AddAttribute(sequence + 4, "class", "col-md-3");
            builder.OpenComponent<RadzenLabel>(sequence + 5);
            builder.AddAttribute(sequence + 6, "Text", label);
            if (component != null)
            {
                builder.AddAttribute(sequence + 7, "Component", component);
            }
            builder.AddAttribute(sequence + 8, "style", "width: 100%");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(sequence + 9, "div");
            builder.AddAttribute(sequence + 10, "class", "col-md-5");
            builder.AddContent(sequence + 11, field);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps a fragment in a RadzenFieldset whose legend is text, using sequence through
        /// sequence+2.
        /// </summary>
        private static void RenderFieldset(RenderTreeBuilder builder, int sequence, string text, RenderFragment content)
        {
            builder.OpenComponent<RadzenFieldset>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Has the same shape as RenderFieldset but builds a RadzenTabsItem: Text is the tab header
        /// and content is its body.
        /// </summary>
        private static void RenderTab(RenderTreeBuilder builder, int sequence, string text, RenderFragment content)
        {
            builder.OpenComponent<RadzenTabsItem>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Puts an outer div with the given column class around a horizontal RadzenStack that lines
        /// up content side by side. It uses sequence through sequence+4.
        /// </summary>
        private static void RenderStackColumn(RenderTreeBuilder builder, int sequence, string columnClass, RenderFragment content)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", columnClass);
            builder.OpenComponent<RadzenStack>(sequence + 2);
            builder.AddAttribute(sequence + 3, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(sequence + 4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds a row holding one col-md-3 stack column, used for the switch and checkbox lines
        /// above CardCost tables. It uses sequence through sequence+6.
        /// </summary>
        private static void RenderStackRow(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "row");
            RenderStackColumn(builder, sequence + 2, "align-items-center d-flex col-md-3", content);
            builder.CloseElement();
        }

        /// <summary>
        /// Pairs option controls with their cost table. It builds an outer div with outerClass and
        /// an inner row, then a col-md-4 stack of options at sequence+4 to +8 and the CardCost row
        /// at sequence+10 to +14. A caller therefore reserves 15 numbers from its base.
        /// </summary>
        private static void RenderOptionGroup(RenderTreeBuilder builder, int sequence, string outerClass, RenderFragment options, IList<BillingItem> items, bool useDecimal)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", outerClass);
            builder.OpenElement(sequence + 2, "div");
            builder.AddAttribute(sequence + 3, "class", "row");
            RenderStackColumn(builder, sequence + 4, "align-items-center d-flex col-md-4", options);
            RenderCardCostRow(builder, sequence + 10, items, useDecimal);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Hands CardCost the same list object that lives in pricelist, along with the UseDecimal
        /// flag. Any change CardCost makes to that list or its items is therefore part of the model
        /// that Submit sends.
        /// </summary>
        private static void RenderCardCostRow(RenderTreeBuilder builder, int sequence, IList<BillingItem> items, bool useDecimal)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "row");
            builder.OpenComponent<CardCost>(sequence + 2);
            builder.AddAttribute(sequence + 3, "Data", items);
            builder.AddAttribute(sequence + 4, "UseDecimal", useDecimal);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Adds TextAlign only when one is supplied. Text always uses sequence+2, so skipping
        /// sequence+1 shifts nothing.
        /// </summary>
        private static void RenderLabel(RenderTreeBuilder builder, int sequence, string text, string textAlign = null)
        {
            builder.OpenComponent<RadzenLabel>(sequence);
            if (textAlign != null)
            {
                builder.AddAttribute(sequence + 1, "TextAlign", textAlign);
            }
            builder.AddAttribute(sequence + 2, "Text", text);
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds two-way by hand: Value supplies the current string, ValueChanged runs setValue to
        /// write edits back, and ValueExpression tells the form which member is edited. Callers
        /// point all three at the same member, for example pricelist.Name.
        /// </summary>
        private void RenderTextBox(RenderTreeBuilder builder, int sequence, string name, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<RadzenTextBox>(sequence);
            builder.AddAttribute(sequence + 1, "style", "display: block; width: 100%");
            builder.AddAttribute(sequence + 2, "Name", name);
            builder.AddAttribute(sequence + 3, "Value", value);
            builder.AddAttribute(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(sequence + 5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Works like RenderTextBox for a bool, plus a Change callback that calls OnChange with
        /// changeName so the named switch can update the UsePercent pair.
        /// </summary>
        private void RenderSwitch(RenderTreeBuilder builder, int sequence, string changeName, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression)
        {
            builder.OpenComponent<RadzenSwitch>(sequence);
            builder.AddAttribute(sequence + 1, "Change", EventCallback.Factory.Create<bool>(this, args => OnChange(args, changeName)));
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.AddAttribute(sequence + 3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(sequence + 4, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds a checkbox through the same three parts. MouseEnter is wired only when a callback
        /// is given, and the tooltip helpers then receive the checkbox element; otherwise offset
        /// sequence+2 is left unused.
        /// </summary>
        private void RenderCheckBox(RenderTreeBuilder builder, int sequence, string name, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression, Action<ElementReference> mouseEnter = null)
        {
            builder.OpenComponent<RadzenCheckBox<bool>>(sequence);
            builder.AddAttribute(sequence + 1, "Name", name);
            if (mouseEnter != null)
            {
                builder.AddAttribute(sequence + 2, "MouseEnter", EventCallback.Factory.Create<ElementReference>(this, mouseEnter));
            }
            builder.AddAttribute(sequence + 3, "Value", value);
            builder.AddAttribute(sequence + 4, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(sequence + 5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a decimal input inside a div with columnClass. Min is fixed at 0 and Max comes
        /// from the caller, both passed as decimal?, and Step is "0.5". Width is added only when
        /// non-null, which BuildLiveStock relies on by passing null.
        /// </summary>
        private void RenderNumeric(RenderTreeBuilder builder, int sequence, string columnClass, string name, string width, string style, decimal max, string format, decimal value, Action<decimal> setValue, Expression<Func<decimal>> valueExpression)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", columnClass);
            builder.OpenComponent<RadzenNumeric<decimal>>(sequence + 2);
            if (width != null)
            {
                builder.AddAttribute(sequence + 3, "Width", width);
            }
            builder.AddAttribute(sequence + 4, "TextAlign", TextAlign.Right);
            builder.AddAttribute(sequence + 5, "style", style);
            builder.AddAttribute(sequence + 6, "Min", (decimal?)0m);
            builder.AddAttribute(sequence + 7, "Max", (decimal?)max);
            builder.AddAttribute(sequence + 8, "Step", "0.5");
            builder.AddAttribute(sequence + 9, "Format", format);
            builder.AddAttribute(sequence + 10, "Name", name);
            builder.AddAttribute(sequence + 11, "Value", value);
            builder.AddAttribute(sequence + 12, "ValueChanged", EventCallback.Factory.Create<decimal>(this, setValue));
            builder.AddAttribute(sequence + 13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
