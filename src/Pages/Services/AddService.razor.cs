/*
 * Renders a form for creating a product service record, meant to run inside a Radzen dialog
 * because both submit and cancel end by closing the dialog. OnInitializedAsync checks whether the
 * signed-in user is an admin and seeds a fresh ProductServiceDto with price changes allowed.
 * BuildRenderTree then binds each input straight to fields of that DTO through ValueChanged
 * callbacks. On submit, FormSubmit sends the DTO through the product service repository. Success
 * closes the dialog and passes the DTO back, an error response shows its body in a notification,
 * and a thrown exception turns on the in-page error alert.
 */
using Billing.Client.HttpRepository;
using Billing.Shared.DataTranferObjects;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Radzen;
using Radzen.Blazor;

using System.Linq.Expressions;

namespace Billing.Client.Pages.Services;

[Authorize]
[Route("/add-service")]
public class AddService : ComponentBase
{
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

    /// <summary>
    /// Set once during initialization and bound to the Visible attribute of the price lock label
    /// and checkbox, so non-admins cannot toggle AllowPriceChange from this form and it keeps its
    /// true default.
    /// </summary>
    protected bool UserIsAdmin = false;
    /// <summary>
    /// Set only in FormSubmit's catch block and bound to the alert's Visible attribute, which is
    /// read again on each render.
    /// </summary>
    protected bool errorVisible;
    /// <summary>
    /// The DTO being edited: every input writes back into this one instance, and the same instance
    /// is sent to the server and returned through DialogService.Close.
    /// </summary>
    protected ProductServiceDto service;

    protected override async Task OnInitializedAsync()
    {
        // The first render can happen while this await is pending, with service still null. The
        // form's Visible attribute checks service != null, which is false during that render.
        var isAdmin = await Helpers.AuthHelper.IsAuthenticatedAsAdmin(AuthState);
        if (isAdmin)
        {
            UserIsAdmin = true;
        }

        // AllowPriceChange starts true so the price field is editable by default; only the
        // admin-visible checkbox can clear it.
        service = new ProductServiceDto()
        {
            AllowPriceChange = true,
        };
    }

    protected async Task FormSubmit()
    {
        try
        {
            // Called through the form's Submit callback; the returned HTTP response decides which
            // of the outcomes follows.
            var response = await ProductServiceRepo.CreateProductService(service);

            if (response.IsSuccessStatusCode)
            {
                // Passes the DTO as the dialog result, so the opener can tell a save (the DTO)
                // from a cancel (null).
                DialogService.Close(service);
            }
            else
            {
                // The response body is shown as-is in the error notification, and the dialog stays
                // open so the user can change the data and submit again.
                string message = await response.Content.ReadAsStringAsync();
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = message });
            }
        }
        catch (Exception ex)
        {
            // Only thrown exceptions reach here. The flag is picked up by the re-render that
            // follows the event callback, which shows the error alert above the form.
            errorVisible = true;
        }
    }

    /// <summary>
    /// Inverse of AllowPriceChange: when price changes are not allowed, the numeric price input is
    /// rendered read-only. Because it is called on each render, toggling the checkbox takes effect
    /// at once.
    /// </summary>
    private bool IsPriceChangeReadonly(ProductServiceDto service)
    {
        return !service.AllowPriceChange;
    }

    protected async Task CancelButtonClick(MouseEventArgs args)
    {
        // Closing with null tells the caller nothing was saved, and the edited DTO is dropped.
        DialogService.Close(null);
    }

    /// <summary>
    /// Hand-built render tree. Each sequence number must stay fixed for its source position,
    /// because Blazor's diffing matches frames by these numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A style block in the rendered markup applies by selector to the whole page, so it also
        // affects other forms and Radzen buttons while this component is shown.
        builder.AddMarkupContent(0, "<style>\r\n    form .row {\r\n        margin-bottom: 16px;\r\n    }\r\n\r\n    form .popup {\r\n        width: 70%;\r\n    }\r\n\r\n    .rz-button {\r\n        text-transform: none;\r\n    }\r\n</style>\r\n\r\n\r\n");

        builder.OpenComponent<PageTitle>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(3, "Προσθήκη Υπηρεσίας")));
        builder.CloseComponent();

        builder.AddMarkupContent(4, "\r\n");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-md-12");

        builder.OpenComponent<RadzenAlert>(7);
        builder.AddAttribute(8, "Shade", Shade.Darker);
        builder.AddAttribute(9, "Variant", Variant.Flat);
        builder.AddAttribute(10, "Size", AlertSize.Small);
        builder.AddAttribute(11, "AlertStyle", AlertStyle.Danger);
        // Re-evaluated on every render, so once FormSubmit sets errorVisible, the alert appears
        // after the callback completes.
        builder.AddAttribute(12, "Visible", errorVisible);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(alert => alert.AddMarkupContent(14, "Αδυναμία αποθήκευσης εγγραφής")));
        builder.CloseComponent();

        builder.AddMarkupContent(15, "\r\n\r\n    ");

        builder.OpenComponent<RadzenTemplateForm<ProductServiceDto>>(16);
        builder.AddAttribute(17, "Data", service);
        builder.AddAttribute(18, "Visible", service != null);
        // FormSubmit takes no parameter, so the submitted DTO argument is ignored and the method
        // reads the service field instead, which is the same object given as Data.
        builder.AddAttribute(19, "Submit", EventCallback.Factory.Create<ProductServiceDto>(this, FormSubmit));
        // The EditContext argument is not used. Inputs bind directly to the service field, and
        // each ValueExpression identifies the bound property to the form's validation.
        builder.AddAttribute(20, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            // Service code
            form.OpenElement(21, "div");
            form.AddAttribute(22, "style", "margin-bottom: 1rem");
            form.AddAttribute(23, "class", "row");
            form.OpenElement(24, "div");
            form.AddAttribute(25, "class", "col-md-3");
            form.OpenComponent<RadzenLabel>(26);
            form.AddAttribute(27, "Text", "Κωδικός");
            // The label's Component value matches the text box Name and the required validator's
            // Component, which ties all three together.
            form.AddAttribute(28, "Component", "ServiceCode");
            form.AddAttribute(29, "style", "width: 100%");
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(30, "\r\n            ");
            form.OpenElement(31, "div");
            form.AddAttribute(32, "class", "col-md-9");
            form.OpenComponent<RadzenTextBox>(33);
            form.AddAttribute(34, "style", "display: block; width: 100%");
            form.AddAttribute(35, "Name", "ServiceCode");
            form.AddAttribute(36, "Value", service.ServiceCode);
            // ValueChanged writes straight into the DTO, so no separate copy is kept for cancel to
            // restore.
            form.AddAttribute(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => service.ServiceCode = value));
            form.AddAttribute(38, "ValueExpression", (Expression<Func<string>>)(() => service.ServiceCode));
            form.CloseComponent();
            form.AddMarkupContent(39, "\r\n                ");
            // Only the service code has a validator; description, price and the lock checkbox are
            // not checked here.
            form.OpenComponent<RadzenRequiredValidator>(40);
            form.AddAttribute(41, "Component", "ServiceCode");
            form.AddAttribute(42, "Text", "o Κωδικός χρειάζεται");
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();

            form.AddMarkupContent(43, "\r\n        ");

            // Description
            form.OpenElement(44, "div");
            form.AddAttribute(45, "style", "margin-bottom: 1rem");
            form.AddAttribute(46, "class", "row");
            form.OpenElement(47, "div");
            form.AddAttribute(48, "class", "col-md-3");
            form.OpenComponent<RadzenLabel>(49);
            form.AddAttribute(50, "Text", "Περιγραφή");
            form.AddAttribute(51, "Component", "name");
            form.AddAttribute(52, "style", "width: 100%");
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(53, "\r\n            ");
            form.OpenElement(54, "div");
            form.AddAttribute(55, "class", "col-md-9");
            form.OpenComponent<RadzenTextBox>(56);
            form.AddAttribute(57, "style", "display: block; width: 100%");
            form.AddAttribute(58, "Name", "Name");
            form.AddAttribute(59, "Value", service.Name);
            form.AddAttribute(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => service.Name = value));
            form.AddAttribute(61, "ValueExpression", (Expression<Func<string>>)(() => service.Name));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();

            form.AddMarkupContent(62, "\r\n        \r\n        ");

            // Price
            form.OpenElement(63, "div");
            form.AddAttribute(64, "style", "margin-bottom: 1rem");
            form.AddAttribute(65, "class", "row");
            form.OpenElement(66, "div");
            form.AddAttribute(67, "class", "col-md-3");
            form.OpenComponent<RadzenLabel>(68);
            form.AddAttribute(69, "Text", "Τιμή");
            form.AddAttribute(70, "Component", "Price");
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(71, "\r\n            ");
            form.OpenElement(72, "div");
            form.AddAttribute(73, "class", "col-md-9");
            form.OpenComponent<RadzenNumeric<decimal>>(74);
            form.AddAttribute(75, "Step", "300");
            form.AddAttribute(76, "TextAlign", TextAlign.Right);
            form.AddAttribute(77, "style", "display: block; width: 50%");
            form.AddAttribute(78, "Name", "Price");
            // Computed from the current AllowPriceChange on each render. With the checkbox
            // cleared, the price keeps its last value but cannot be edited.
            form.AddAttribute(79, "ReadOnly", IsPriceChangeReadonly(service));
            form.AddAttribute(80, "Value", service.Price);
            form.AddAttribute(81, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => service.Price = value));
            // The expression type must match the Price property type and the
            // RadzenNumeric<decimal> type argument for binding to compile.
            form.AddAttribute(82, "ValueExpression", (Expression<Func<decimal>>)(() => service.Price));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();

            form.AddMarkupContent(83, "\r\n\r\n        ");

            // Price lock
            form.OpenElement(84, "div");
            form.AddAttribute(85, "style", "margin-bottom: 1rem");
            form.AddAttribute(86, "class", "row");
            form.OpenElement(87, "div");
            form.AddAttribute(88, "class", "col-md-3");
            form.OpenComponent<RadzenLabel>(89);
            form.AddAttribute(90, "Text", "Κλείδωμα Τιμής");
            form.AddAttribute(91, "Component", "PriceChange");
            form.AddAttribute(92, "style", "width: 100%");
            // The label and checkbox are hidden together for non-admins, while the row around them
            // still renders.
            form.AddAttribute(93, "Visible", UserIsAdmin);
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(94, "\r\n            ");
            form.OpenElement(95, "div");
            form.AddAttribute(96, "class", "col-md-9");
            form.OpenComponent<RadzenCheckBox<bool>>(97);
            form.AddAttribute(98, "Name", "PriceChange");
            form.AddAttribute(99, "Visible", UserIsAdmin);
            form.AddAttribute(100, "Value", service.AllowPriceChange);
            // Toggling updates AllowPriceChange, and the next render flips the price input's
            // ReadOnly through IsPriceChangeReadonly.
            form.AddAttribute(101, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => service.AllowPriceChange = value));
            form.AddAttribute(102, "ValueExpression", (Expression<Func<bool>>)(() => service.AllowPriceChange));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();

            form.AddMarkupContent(103, "\r\n\r\n        ");

            // Buttons
            form.OpenElement(104, "div");
            form.AddAttribute(105, "class", "row");
            form.OpenElement(106, "div");
            form.AddAttribute(107, "class", "col d-flex justify-content-end");
            form.AddAttribute(108, "style", "margin-top: 1rem");
            form.OpenComponent<RadzenButton>(109);
            form.AddAttribute(110, "ButtonStyle", ButtonStyle.Primary);
            // The submit type makes the enclosing RadzenTemplateForm handle the click through its
            // Submit callback; the button has no Click handler of its own.
            form.AddAttribute(111, "ButtonType", ButtonType.Submit);
            form.AddAttribute(112, "Icon", "save");
            form.AddAttribute(113, "Text", "Αποθήκευση");
            form.AddAttribute(114, "Style", "margin-right: 0.5rem");
            form.AddAttribute(115, "Variant", Variant.Flat);
            form.CloseComponent();
            form.AddMarkupContent(116, "\r\n                ");
            form.OpenComponent<RadzenButton>(117);
            form.AddAttribute(118, "ButtonStyle", ButtonStyle.Light);
            form.AddAttribute(119, "Text", "Άκυρο");
            form.AddAttribute(120, "Variant", Variant.Flat);
            // Not a submit button, so cancel goes straight to CancelButtonClick without going
            // through the form's Submit handling.
            form.AddAttribute(121, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
