/*
 * Blazor page that loads one record by the numeric AppId route value, shows its header details
 * read-only, and lists its field rows in a multi-select grid sorted by owner tax number. The whole
 * UI is built by hand on the RenderTreeBuilder rather than from Razor markup. When the user clicks
 * the view button, the selection is copied onto each row's isSelected flag and checked for exactly
 * one distinct owner tax number. The record is then sent to the repository for HTML, which a
 * dialog shows with print, Word export and cancel actions. Two pieces of state are shared across
 * these steps: misthotirio and selectedFields, which the grid binds two-way.
 */
using Append.Blazor.Printing;
using Billing.Client.HttpRepository;
using Billing.Shared.DataTranferObjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisthotiriaFieldDetails = Billing.Shared.DataTranferObjects.MisthotiriaDto.MisthotiriaFieldDetails;

namespace Billing.Client.Pages.Misthotiria
{
    [Route("/misthotiria-create/AppId/{AppId}")]
    public class Misthotiria : ComponentBase
    {
		[Parameter]
		public string AppId { get; set; }

		/// <summary>
		/// Set nowhere in the code below and read by none of its rendering.
		/// </summary>
		protected bool errorVisible;
    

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
        public IMisthotiriaHttpRepository MisthotiriaRepo { get; set; }

        [Inject]
        public HttpInterceptorService Interceptor { get; set; }
        /// <summary>
        /// Starts as an empty DTO so the first render, which runs before OnInitializedAsync
        /// finishes, has an object to bind the form and detail rows to.
        /// </summary>
        protected MisthotiriaDto misthotirio = new MisthotiriaDto();
        /// <summary>
        /// Filled by the component reference capture in BuildFormContent on each render.
        /// </summary>
        RadzenDataGrid<MisthotiriaFieldDetails> grid;
        /// <summary>
        /// Two-way bound to the grid's Value. Null and an empty list both mean nothing is selected,
        /// but the button handler shows different alerts for the two cases.
        /// </summary>
        protected IList<MisthotiriaFieldDetails> selectedFields;
        /// <summary>
        /// Number of distinct owner tax numbers among the selected rows, written by IsOwnerUnique
        /// and read by ViewMisthotirioButtonClick.
        /// </summary>
        protected int unique;
        /// <summary>
        /// Switches the view between the "no fields" fieldset and the grid plus view button, which
        /// are rendered with opposite Visible values.
        /// </summary>
        protected bool isEmpty;

        /// <summary>
        /// Loads the record once when the component initialises. Any exception from the
        /// interceptor, the repository or the sorting is caught and shown as an error notification.
        /// In that case misthotirio keeps whatever it held before the failing step, and isEmpty
        /// keeps its previous value.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {

            try
            {
                // Called before the repository request, so it is already in place when
                // GetMisthotiria runs.
                Interceptor.RegisterEvent();

                int appId = 0;
                // A missing or non-numeric AppId leaves appId at 0, and 0 is still passed to the
                // repository rather than stopping the load.
                if (AppId != null)
                {
                    int.TryParse(AppId, out appId);
                }
                misthotirio = await MisthotiriaRepo.GetMisthotiria(appId);
                Console.WriteLine("got GetMisthotiria");
                // With no field rows, the method returns before sorting and the page shows only
                // the details and the empty-state message.
                if (misthotirio.FieldDetails.Count() == 0)
                {
                    isEmpty = true;
                    return;
                }
                isEmpty = false;

                var misthotiria = misthotirio.FieldDetails;

                // Applies the initial order on the client: Tax_number compared under the current
                // culture's string rules. Any other sortOrder value leaves the server's order
                // untouched.
                switch (sortOrder)
                {
                    case SortOrder.Ascending:
                        misthotiria = misthotiria.OrderBy(x => x.Tax_number,
                            StringComparer.CurrentCulture).ToList();
                        break;
                    case SortOrder.Descending:
                        misthotiria = misthotiria.OrderByDescending(x => x.Tax_number,
                            StringComparer.CurrentCulture).ToList();
                        break;
                }


                // The sorted copy replaces the DTO's list, so both the grid and later
                // CalculateHtml calls see the rows in this order.
                misthotirio.FieldDetails = misthotiria;
            }
            catch (Exception ex)
            {

                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = $"Αδυναμία εμφάνισης μισθωτηρίου." });


            }

        }

        protected async Task Grid0LoadData(Radzen.LoadDataArgs args)
        {
        }

        /// <summary>
        /// Copies the grid selection onto the rows' isSelected flags so the DTO sent to the
        /// repository carries it. All flags are cleared first; without that, rows deselected since
        /// an earlier click would keep true. A row is matched by reference, because the selected
        /// list holds the same row objects the grid was given.
        /// </summary>
        protected async Task SetSelectedFields()
        {
            if (misthotirio != null)
            {
                foreach (var item in misthotirio.FieldDetails)
                {
                    item.isSelected = false;
                }
            }
            if (selectedFields != null)
            {
                foreach (var item in selectedFields)
                {
                    item.isSelected = true;
                }
            }
        }


        /// <summary>
        /// Counts distinct owner tax numbers in the selection. Selected rows with tax numbers A, A,
        /// B give 2, and a null or empty selection gives 0. A null Tax_number counts as one value
        /// of its own, because Distinct treats null as a value.
        /// </summary>
        protected async Task IsOwnerUnique()
        {
            IList<string> owners = new List<string>(); 
            if (selectedFields != null)
            {
                foreach (var item in selectedFields)
                {
                    owners.Add(item.Tax_number);
                }
            }
            unique = owners.Distinct().ToList().Count();
        }
     

        /// <summary>
        /// Wraps the server-generated HTML in MarkupString so Blazor renders it as markup instead
        /// of escaping it as text. If the repository call fails, a fixed error paragraph is
        /// returned in its place, so the dialog always gets something to render.
        /// </summary>
        protected async Task<MarkupString> ViewMisthotirio()
        {
            try
            {
                var htmlpage = await MisthotiriaRepo.CalculateHtml(misthotirio);
                return new MarkupString(htmlpage);

            }
            catch (Exception e)
            {
                return new MarkupString("<p>Αδυναμία δημιουργίας HTML Ιδιωτικού Συμφωνητικού Αγρομίσθωσης</p>");
            }
        }

        /// <summary>
        /// Exports the current record to Word through the JS runtime. The download name is made of
        /// the UTC date as yyyy-MM-dd, the record's tax number, last name and first name, joined by
        /// underscores.
        /// </summary>
        protected async Task ViewDocMisthotirio(DialogService ds)
        {

            try
            {
                var fileStream = await MisthotiriaRepo.CalculateWord(misthotirio);
                await Billing.Client.Services.DownloadFile.ExportToWordAsync(JSRuntime, fileStream, $"misthotirio_{DateTimeOffset.UtcNow.ToString("yyyy-MM-dd")}_{misthotirio.Tax_number}_{misthotirio.Last_name}_{misthotirio.First_name}"); 
            }
            catch (Exception e)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = $"Αδυναμία αποθήκευσης μισθωτηρίου σε Word." });
            }

            // Runs after both success and failure, so the dialog passed in closes with true even
            // when the export failed and only a notification was shown.
            ds.Close(true);
        }

        SortOrder sortOrder;

        /// <summary>
        /// Renders the page tree by hand. Each sequence number is a constant fixed to its call
        /// site, which Blazor's diffing uses to match frames between renders. Every nested
        /// RenderFragment starts its own sequence space, which is why the numbers restart at 0
        /// inside fragments.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Injects page-scoped CSS and the print stylesheet as one static markup frame.
            builder.AddMarkupContent(0, "<style>\r\n    .rz-button {\r\n        text-transform: none;\r\n    }\r\n\r\n    .rz-column-title-content {\r\n        font-weight: bold;\r\n    }\r\n</style>\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"print.min.css\">\r\n");

            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Μισθωτήριο")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            builder.AddAttribute(5, "style", "margin-bottom: 1rem");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-12 col-md-6");
            builder.OpenComponent<RadzenText>(8);
            builder.AddAttribute(9, "Text", "Μισθωτήριο");
            builder.AddAttribute(10, "TextStyle", TextStyle.H3);
            builder.AddAttribute(11, "TagName", TagName.H1);
            builder.AddAttribute(12, "style", "margin: 0");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The form's child content ignores the EditContext it is given and always renders
            // BuildFormContent.
            RenderFragment<EditContext> formContent = context => BuildFormContent;

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-md-12");
            // The template form is bound to the current misthotirio. It is rebound on each render,
            // so the fetched DTO replaces the initial empty one once loading completes.
            builder.OpenComponent<RadzenTemplateForm<MisthotiriaDto>>(15);
            builder.AddAttribute(16, "Data", misthotirio);
            builder.AddAttribute(17, "ChildContent", formContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Lays out, in order, the details fieldset, the empty-state fieldset, the selection grid
        /// and the view button. The last three are toggled by isEmpty.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddAttribute(1, "Text", "Στοιχεία Μισθωτηρίου");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildDetailsContent);
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "margin-top: 2rem");
            builder.AddAttribute(5, "class", "col-md-12");
            builder.OpenComponent<RadzenFieldset>(6);
            builder.AddAttribute(7, "Visible", isEmpty);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildEmptyContent);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");
            builder.AddAttribute(11, "style", "margin-top: 1rem");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-md-12");
            builder.OpenComponent<RadzenDataGrid<MisthotiriaFieldDetails>>(14);
            // The grid gets FieldDetails directly, so selected items are the same instances held
            // in misthotirio, and SetSelectedFields and the header checkbox rely on that identity.
            builder.AddAttribute(15, "Data", (IEnumerable<MisthotiriaFieldDetails>)misthotirio.FieldDetails);
            builder.AddAttribute(16, "AllowFiltering", false);
            builder.AddAttribute(17, "AllowColumnResize", true);
            builder.AddAttribute(18, "AllowSorting", true);
            builder.AddAttribute(19, "Density", Density.Compact);
            builder.AddAttribute(20, "ColumnWidth", "140px");
            builder.AddAttribute(21, "AllowVirtualization", false);
            builder.AddAttribute(22, "AllowPaging", false);
            builder.AddAttribute(23, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, Grid0LoadData));
            // Selection is made by clicking rows, in Multiple mode. The checkbox cells only
            // display the state, since they have no Change handler of their own.
            builder.AddAttribute(24, "AllowRowSelectOnRowClick", true);
            builder.AddAttribute(25, "SelectionMode", DataGridSelectionMode.Multiple);
            builder.AddAttribute(26, "Visible", !isEmpty);
            builder.AddAttribute(27, "Value", selectedFields);
            // Every grid selection change replaces selectedFields, and the header checkbox also
            // reads it when the column templates next render.
            builder.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<IList<MisthotiriaFieldDetails>>(this, value => selectedFields = value));
            builder.AddAttribute(29, "Columns", (RenderFragment)BuildGridColumns);
            builder.AddComponentReferenceCapture(30, value => grid = (RadzenDataGrid<MisthotiriaFieldDetails>)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "style", "margin-top: 1rem");
            builder.AddAttribute(33, "class", "row");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-md-2");
            builder.AddAttribute(36, "style", "margin-top: 1rem");
            builder.OpenComponent<RadzenButton>(37);
            builder.AddAttribute(38, "ButtonStyle", ButtonStyle.Warning);
            builder.AddAttribute(39, "Icon", "preview");
            builder.AddAttribute(40, "Size", ButtonSize.Medium);
            builder.AddAttribute(41, "Shade", Shade.Darker);
            builder.AddAttribute(42, "Variant", Variant.Flat);
            builder.AddAttribute(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ViewMisthotirioButtonClick));
            builder.AddAttribute(44, "Text", "Εμφάνιση Ιδιωτικού Συμφωνητικού Αγρομίσθωσης");
            builder.AddAttribute(45, "Visible", !isEmpty);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the record header. The first row links the record Id to its Url in a new tab,
        /// and the remaining rows go through BuildDetailRow.
        /// </summary>
        private void BuildDetailsContent(RenderTreeBuilder builder)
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
            builder.AddAttribute(12, "Path", misthotirio.Url);
            builder.AddAttribute(13, "target", "_blank");
            builder.AddAttribute(14, "Text", misthotirio.Id);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Each call gets a distinct outer sequence number that becomes the region's key, so
            // the helper's inner numbers 0 to 14 can repeat across calls without confusing the
            // diff.
            BuildDetailRow(builder, 15, "ΑΦΜ", "Tax_number", misthotirio.Tax_number, "Tax_number");
            BuildDetailRow(builder, 16, "Επωνυμία", "name", misthotirio.Name, "Name");
            BuildDetailRow(builder, 17, "Όνομα", "First_name", misthotirio.First_name, "First_name");
            BuildDetailRow(builder, 18, "Επώνυμο", "Last_name", misthotirio.Last_name, "Last_name");
            BuildDetailRow(builder, 19, "Πατρώνυμο", "Father_name", misthotirio.Father_name, "Father_name");
            BuildDetailRow(builder, 20, "ΑΦΜ", "Tax_number", misthotirio.Tax_number, "Tax_number");
            BuildDetailRow(builder, 21, "Έδρα Εκμετάλλευσης", "CommunityField", misthotirio.CommunityField, "CommunityField");
        }

        /// <summary>
        /// Draws one label/value row inside its own region, so it can be called several times from
        /// the same parent with fixed inner sequence numbers.
        /// </summary>
        private static void BuildDetailRow(RenderTreeBuilder builder, int sequence, string label, string component, string value, string name)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-3");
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
        /// Static so it can be passed as a RenderFragment without capturing the component, because
        /// its message depends on no state.
        /// </summary>
        private static void BuildEmptyContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-10");
            builder.OpenComponent<RadzenLabel>(4);
            builder.AddAttribute(5, "TextAlign", "TextAlign.Center");
            builder.AddAttribute(6, "Text", "Δεν υπάρχουν αγροτεμάχια που να ικανοποιούν τα κριτήρια ενοικίασης");
            builder.AddAttribute(7, "style", "width: 100%; text-align:center;font-weight:bold; margin-top: 1rem");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the columns: a checkbox column, the Tax_number column tied to the initial
        /// sortOrder, and plain data columns added through BuildColumn.
        /// </summary>
        private void BuildGridColumns(RenderTreeBuilder builder)
        {
            RenderFragment headerTemplate = header =>
            {
                // Works out the header checkbox state from the selection. With 3 rows: 0 selected
                // gives false, 2 selected gives null, and 3 selected gives true, because the last
                // branch is only reached when every row is selected and the list is non-empty.
                bool? allSelected = selectedFields == null || !selectedFields.Any()
                    ? false
                    : !misthotirio.FieldDetails.All(i => selectedFields.Contains(i))
                        ? (bool?)null
                        : misthotirio.FieldDetails.Any(i => selectedFields.Contains(i));

                header.OpenComponent<RadzenCheckBox<bool?>>(0);
                header.AddAttribute(1, "TriState", false);
                header.AddAttribute(2, "InputAttributes", new Dictionary<string, object>() { { "aria-label", "Select all items" } });
                header.AddAttribute(3, "Value", allSelected);
                // Checking the header selects every row as a new list. Unchecking sets the
                // selection to null, which the button handler then reports as having no selection.
                header.AddAttribute(4, "Change", EventCallback.Factory.Create<bool?>(this, args => selectedFields = args == true ? misthotirio.FieldDetails.ToList() : null));
                header.CloseComponent();
            };

            RenderFragment<MisthotiriaFieldDetails> template = data => cell =>
            {
                cell.OpenComponent<RadzenCheckBox<bool>>(0);
                cell.AddAttribute(1, "TriState", false);
                // Shows membership in selectedFields by reference and does not change it. A null
                // selection shows every box unchecked.
                cell.AddAttribute(2, "Value", selectedFields != null && selectedFields.Contains(data));
                cell.AddAttribute(3, "InputAttributes", new Dictionary<string, object>() { { "aria-label", "Select item" } });
                cell.CloseComponent();
            };

            builder.OpenComponent<RadzenDataGridColumn<MisthotiriaFieldDetails>>(0);
            builder.AddAttribute(1, "Width", "60px");
            builder.AddAttribute(2, "Sortable", false);
            builder.AddAttribute(3, "Filterable", false);
            builder.AddAttribute(4, "HeaderTemplate", headerTemplate);
            builder.AddAttribute(5, "Template", template);
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<MisthotiriaFieldDetails>>(6);
            builder.AddAttribute(7, "Property", "Tax_number");
            builder.AddAttribute(8, "Title", "Α.Φ.Μ.");
            builder.AddAttribute(9, "Width", "50");
            builder.AddAttribute(10, "Sortable", true);
            // Passing the same sortOrder that OnInitializedAsync sorted by keeps the grid's sort
            // indicator in step with the order the rows were loaded in.
            builder.AddAttribute(11, "SortOrder", (SortOrder?)sortOrder);
            builder.CloseComponent();

            BuildColumn(builder, 12, "Full_name", "Ονοματεπώνυμο Ιδιοκτήτη", "100");
            BuildColumn(builder, 13, "Community", "Κοινότητα", "100");
            BuildColumn(builder, 14, "Toponimio", "Τοπονύμιο", "50");
            BuildColumn(builder, 15, "Cultivation", "Είδος Καλ/γειας", "50");
            BuildColumn(builder, 16, "Total_area", "Έκταση (ha)", "50");
            BuildColumn(builder, 17, "Rental_start_date", "Ημ. Έναρξης", "50", "{0:d}");
            BuildColumn(builder, 18, "Rental_end_date", "Ημ. Λήξης", "50", "{0:d}");
            BuildColumn(builder, 19, "Atak", "Α.Τ.Α.Κ", "50");
        }

        /// <summary>
        /// Adds one data column inside its own region keyed by sequence. With a null formatString,
        /// attribute 4 is left out and the grid's default formatting applies. The callers pass
        /// "{0:d}", the current culture's short date pattern, for the two date columns.
        /// </summary>
        private static void BuildColumn(RenderTreeBuilder builder, int sequence, string property, string title, string width, string formatString = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<MisthotiriaFieldDetails>>(0);
            builder.AddAttribute(1, "Property", property);
            builder.AddAttribute(2, "Title", title);
            builder.AddAttribute(3, "Width", width);
            if (formatString != null)
            {
                builder.AddAttribute(4, "FormatString", formatString);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Handles the view button in a fixed order. Flags are synced first and the owner count is
        /// taken next, so both reflect the current selection. The document is requested only for
        /// exactly one owner, and the dialog opens only after misthotirioMarkup is set, because the
        /// dialog renders it.
        /// </summary>
        protected async Task ViewMisthotirioButtonClick(MouseEventArgs args)
        {
            await SetSelectedFields();
            await IsOwnerUnique();
            if (misthotirio != null && selectedFields != null)
            {
                // A non-null but empty list reaches this branch, for example after every row has
                // been deselected by clicking.
                if (unique == 0)
                {
                    await DialogService.Alert("Πρέπει να επιλέξετε τουλάχιστον ένα αγροτεμάχιο.", "Λάθος", new AlertOptions() { OkButtonText = "OK" });
                }
                else if (unique > 1)
                {
                    await DialogService.Alert("Πρέπει να επιλέξετε αγροτεμάχια με κοινό ιδιοκτήτη.", "Λάθος", new AlertOptions() { OkButtonText = "OK" });
                }
                else
                {
                    misthotirioMarkup = await ViewMisthotirio();
                    await PrintMisthotirioDialog();
                }
            }
            else
            {
                // Reached when selectedFields is null, that is before any selection, or after the
                // header checkbox was unchecked.
                await DialogService.Alert("Δεν υπάρχει επιλεγμένο μισθωτήριο", "Λάθος", new AlertOptions() { OkButtonText = "OK" });
            }
        }
        
        /// <summary>
        /// Holds the last generated HTML. The dialog body and its print button read it when
        /// clicked.
        /// </summary>
        MarkupString misthotirioMarkup;

        [Inject]
        private IPrintingService PrintingService { get; set; }

        /// <summary>
        /// Opens a modal that shows the generated HTML and three actions, and waits until the
        /// dialog is closed. Esc is disabled, so the dialog closes only through its buttons.
        /// </summary>
        private async Task PrintMisthotirioDialog()
        {
            RenderFragment<DialogService> content = ds => dialog =>
            {
                dialog.OpenComponent<RadzenStack>(0);
                dialog.AddAttribute(1, "AlignItems", AlignItems.Center);
                dialog.AddAttribute(2, "Gap", "2rem");
                dialog.AddAttribute(3, "Class", "rz-p-12");
                dialog.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenElement(0, "div");
                    // The markup is rendered inside a div with the id html-content.
                    stack.AddAttribute(1, "id", "html-content");
                    stack.AddContent(2, misthotirioMarkup);
                    stack.CloseElement();
                    stack.AddMarkupContent(3, "<p></p>");

                    stack.OpenComponent<RadzenStack>(4);
                    stack.AddAttribute(5, "Orientation", Orientation.Horizontal);
                    stack.AddAttribute(6, "Gap", "0.5rem");
                    stack.AddAttribute(7, "AlignItems", AlignItems.Center);
                    stack.AddAttribute(8, "JustifyContent", JustifyContent.SpaceBetween);
                    stack.AddAttribute(9, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenStack>(0);
                        row.AddAttribute(1, "Orientation", Orientation.Horizontal);
                        row.AddAttribute(2, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<RadzenButton>(0);
                            buttons.AddAttribute(1, "Text", "Εκτύπωση");
                            // Prints first, then closes the dialog with true.
                            buttons.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PrintHtml(misthotirioMarkup); ds.Close(true); }));
                            buttons.AddAttribute(3, "Style", "width: 140px;");
                            buttons.CloseComponent();

                            buttons.OpenComponent<RadzenButton>(4);
                            buttons.AddAttribute(5, "Text", "Αποθήκευση σε Word");
                            // The export task is not awaited here. ViewDocMisthotirio closes the
                            // dialog itself once the export attempt ends.
                            buttons.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewDocMisthotirio(ds); }));
                            buttons.AddAttribute(7, "Style", "width: 140px;");
                            buttons.CloseComponent();

                            buttons.OpenComponent<RadzenButton>(8);
                            buttons.AddAttribute(9, "Text", "Άκυρο");
                            // Closes with false; nothing is printed or exported.
                            buttons.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ds.Close(false); }));
                            buttons.AddAttribute(11, "ButtonStyle", ButtonStyle.Light);
                            buttons.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                dialog.CloseComponent();
            };

            await DialogService.OpenAsync("", content,
            new DialogOptions() { ShowTitle = false, Style = "min-height:auto;min-width:auto;width:auto", CloseDialogOnEsc = false });

        }

        /// <summary>
        /// Sends the stored HTML string to the printing service as raw HTML rather than as a URL or
        /// element id.
        /// </summary>
        private void PrintHtml(MarkupString misthotirioMarkup)
        {
            PrintingService.Print(misthotirioMarkup.Value, true, PrintType.RawHtml);
        }

    }
}
