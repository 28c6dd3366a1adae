/*
 * A user create/edit form, shown through Radzen's dialog service, for a user's profile fields,
 * role flags and an optional password change. OnInitializedAsync reads the route Id. Zero prepares
 * an empty UserDto, and any other value loads that user through IUserHttpRepository. The role bit
 * mask is also unpacked into the list the multi-select edits. BuildRenderTree and its helpers bind
 * each input straight to fields of the shared user object and to rolesValues. FormSubmit packs the
 * roles back into a mask, calls create, or update plus an optional password update, and closes the
 * dialog with the user on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Billing.Client.HttpRepository;
using Billing.Shared;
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

namespace Billing.Client.Pages.Users
{
    /// <summary>
    /// Id is the raw route segment and is parsed with int.Parse in two places. A non-numeric value
    /// throws FormatException, which OnInitializedAsync does not catch.
    /// </summary>
    [Authorize]
    [Route("/edit-user/{Id}")]
    public class EditUser : ComponentBase
    {
        protected string pageTitle = string.Empty;
        /// <summary>
        /// Set only by the catch in FormSubmit and never reset here. Once set, the danger alert
        /// stays visible for the life of the component.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// Null until OnInitializedAsync assigns it. For an existing user that happens only after
        /// the GetUser await, so the first render can see null.
        /// </summary>
        protected UserDto user;

        [Parameter]
        public string Id { get; set; }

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
        public IUserHttpRepository UserRepo { get; set; }

        /// <summary>
        /// True only when the route Id parsed to zero. It makes the username box editable.
        /// FormSubmit re-parses Id itself rather than reading this flag.
        /// </summary>
        protected bool createNewUser = false;
        /// <summary>
        /// Options for the roles multi-select. Item1 is the display text and Item2 is the role bit
        /// value.
        /// </summary>
        protected IEnumerable<Tuple<string, int>> rolesNamesCombo;

        /// <summary>
        /// Role bits currently selected in the dropdown, one entry per bit, e.g. [1, 2] for a
        /// stored mask of 3.
        /// </summary>
        protected IList<int> rolesValues;

        protected override async Task OnInitializedAsync()
        {
            var id = int.Parse(Id);
            // Id zero means "new user": nothing is fetched and the default role bit 1 is
            // preselected.
            if (id == 0)
            {
                pageTitle = "Νέος Χρήστης";
                user = new UserDto();
                rolesValues = new List<int>() { 1 };
                createNewUser = true;
            }
            else
            {
                pageTitle = "Διόρθωση Χρήστη";
                // Roles is treated as a bit mask. Bit 1 and bit 2 are tested separately, so a
                // stored value of 3 yields [1, 2], 2 yields [2], and 0 yields an empty selection.
                // Other bits are dropped and are lost on save.
                user = await UserRepo.GetUser(id);
                rolesValues = new List<int>();
                if ((user.Roles & 1) == 1)
                    rolesValues.Add(1);
                if ((user.Roles & 2) == 2)
                    rolesValues.Add(2);
            }

            // Built after the user is set up. Ordering puts bit 2 first in the list, independent
            // of its numeric value.
            rolesNamesCombo = new List<Tuple<string, int>>()
            {
                new Tuple<string, int>("Διαχειριστής ΚΥΔ", 2),
                new Tuple<string, int>("Υπάλληλος ΚΥΔ", 1)
            };
        }

        /// <summary>
        /// Radzen calls this through the form's Submit callback, so it runs only after the form's
        /// validators have passed. Any exception, including from int.Parse or the HTTP calls, is
        /// caught and only sets errorVisible.
        /// </summary>
        protected async Task FormSubmit()
        {
            try
            {
                // Rebuilds the mask from the selection, the inverse of the unpacking in
                // OnInitializedAsync. For example, [2, 1] gives 0|1|2 = 3, and an empty or cleared
                // selection gives 0.
                var roles = 0;
                if (rolesValues.Contains(1))
                    roles = roles | 1;
                if (rolesValues.Contains(2))
                    roles = roles | 2;

                user.Roles = roles;

                if (int.Parse(Id) == 0)
                {
                    // Stops only when both password fields are filled and differ. If either field
                    // is empty, creation proceeds with whatever is in Password.
                    if (!string.IsNullOrEmpty(user.Password) && !string.IsNullOrEmpty(user.ConfirmPassword) && user.ConfirmPassword != user.Password)
                    {
                        await DialogService.Alert("ο κωδικός χρήσης πρέπει να οριστεί.", "Λάθος",
                            new AlertOptions() { OkButtonText = "OK" });
                        return;
                    }

                    // On a non-success status the dialog stays open and the response body is shown
                    // as an error notification. Closing passes the edited user back to the
                    // dialog's caller.
                    var r = await UserRepo.CreateUser(user);
                    if (r.IsSuccessStatusCode)
                        DialogService.Close(user);
                    else
                    {
                        var content = await r.Content.ReadAsStringAsync();
                        NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = "Error", Detail = content });
                    }
                }
                else
                {
                    // Profile fields and roles are saved first. The password is sent in a second
                    // call only if that succeeds and both password fields are filled and equal.
                    // Otherwise the dialog closes without a password change.
                    var r = await UserRepo.UpdateUser(user);
                    if (r.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(user.Password) && !string.IsNullOrEmpty(user.ConfirmPassword) && user.ConfirmPassword == user.Password)
                        {
                            // Reuses r, so a failure here reports the password response body. The
                            // already-saved profile update is not undone.
                            r = await UserRepo.UpdateUserPassword(user);
                            if (r.IsSuccessStatusCode)
                                DialogService.Close(user);
                            else
                            {
                                var content = await r.Content.ReadAsStringAsync();
                                NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = "Error", Detail = content });
                            }
                        }
                        else
                        {
                            DialogService.Close(user);
                        }
                    }
                    else
                    {
                        var content = await r.Content.ReadAsStringAsync();
                        NotificationService.Notify(new NotificationMessage() { Severity = NotificationSeverity.Error, Summary = "Error", Detail = content });
                    }
                }

            }
            catch (System.Exception)
            {
                // Makes the alert bound to errorVisible appear on the next render; the dialog
                // stays open.
                errorVisible = true;
            }
        }

        /// <summary>
        /// Closes the dialog with a null result, which lets the caller distinguish cancel from a
        /// saved user.
        /// </summary>
        protected async Task CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close(null);
        }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can diff successive renders. They
        /// must not be computed at runtime or reused within one builder scope.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style>\r\n    form .row {\r\n        margin-bottom: 16px;\r\n    }\r\n\r\n    form .popup {\r\n        width: 70%;\r\n    }\r\n\r\n    .rz-button {\r\n        text-transform: none;\r\n    }\r\n</style>");

            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(0, pageTitle)));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-12");

            builder.OpenComponent<RadzenAlert>(5);
            builder.AddAttribute(6, "Shade", Shade.Lighter);
            builder.AddAttribute(7, "Variant", Variant.Flat);
            builder.AddAttribute(8, "Size", AlertSize.Small);
            builder.AddAttribute(9, "AlertStyle", AlertStyle.Danger);
            // Read on every render, so the alert follows errorVisible after FormSubmit sets it.
            builder.AddAttribute(10, "Visible", errorVisible);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(alertBuilder => alertBuilder.AddMarkupContent(0, "Αδυναμία αποθήκευσης χρήστη")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenTemplateForm<UserDto>>(12);
            builder.AddAttribute(13, "Data", user);
            // Hides the form while user is still null, such as during the render that occurs while
            // GetUser is being awaited.
            builder.AddAttribute(14, "Visible", user != null);
            builder.AddAttribute(15, "Submit", EventCallback.Factory.Create<UserDto>(this, FormSubmit));
            // The EditContext argument is ignored; the content always binds to the user field.
            builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Each RenderRow call opens its own region, so rows can use sequence numbers starting at 0
        /// internally. The outer sequences 0 to 31 stay unique in this builder scope.
        /// </summary>
        private void RenderFormContent(RenderTreeBuilder builder)
        {
            RenderRow(builder, 0, "Όνομα Χρήστη (username)", null,
                TextInput("UserName", !createNewUser, user.UserName, value => user.UserName = value, () => user.UserName));
            RenderRow(builder, 1, "Ονοματεπώνυμο", "name",
                TextInput("Name", false, user.Name, value => user.Name = value, () => user.Name));
            RenderRow(builder, 2, "Email", "email",
                TextInput("Email", false, user.Email, value => user.Email = value, () => user.Email));
            RenderRow(builder, 3, "Τηλέφωνο", "phone",
                TextInput("Phone", false, user.Phone, value => user.Phone = value, () => user.Phone));
            RenderRow(builder, 4, "Διεύθυνση", "address",
                TextInput("Address", false, user.Address, value => user.Address = value, () => user.Address));
            RenderRow(builder, 5, "Πόλη", "city",
                TextInput("City", false, user.City, value => user.City = value, () => user.City));
            RenderRow(builder, 6, "Χώρα", "country",
                TextInput("Country", false, user.Country, value => user.Country = value, () => user.Country));
            RenderRow(builder, 7, "Τ.Κ.", "zipcode",
                TextInput("Zipcode", false, user.ZipCode, value => user.ZipCode = value, () => user.ZipCode));
            RenderRow(builder, 8, "Εξουσιοδοτημένος", "isauthorized",
                CheckBoxInput("Authorized", user.IsAuthorized, value => user.IsAuthorized = value, () => user.IsAuthorized));

            // Shows the roles selector only to users in either of the comma-separated roles. Other
            // users submit rolesValues unchanged from what OnInitializedAsync set.
            builder.OpenComponent<AuthorizeView>(9);
            builder.AddAttribute(10, "Roles", "Administrator,kyd_admin");
            builder.AddAttribute(11, "Authorized", (RenderFragment<AuthenticationState>)(state => rolesBuilder =>
                RenderRow(rolesBuilder, 0, "Δικαιώματα Χρήστη", "roles", RenderRolesInput)));
            builder.CloseComponent();

            // Admin flag and password fields render only for the Administrator role. For others,
            // Password and ConfirmPassword stay as loaded, which steers which save path FormSubmit
            // takes.
            builder.OpenComponent<AuthorizeView>(12);
            builder.AddAttribute(13, "Roles", "Administrator");
            builder.AddAttribute(14, "Authorized", (RenderFragment<AuthenticationState>)(state => adminBuilder =>
            {
                RenderRow(adminBuilder, 0, "Διαχειριστής", "isadmin",
                    CheckBoxInput("Admin", user.IsAdmin, value => user.IsAdmin = value, () => user.IsAdmin));
                RenderRow(adminBuilder, 1, "Κωδικός", null,
                    PasswordInput("Password", user.Password, value => user.Password = value, () => user.Password, false));
                RenderRow(adminBuilder, 2, "Επαλήθευση Κωδικού", null,
                    PasswordInput("ConfirmPassword", user.ConfirmPassword, value => user.ConfirmPassword = value, () => user.ConfirmPassword, true));
            }));
            builder.CloseComponent();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col d-flex justify-content-end");
            builder.AddAttribute(19, "style", "margin-top: 1rem");

            builder.OpenComponent<RadzenButton>(20);
            builder.AddAttribute(21, "ButtonStyle", ButtonStyle.Primary);
            // Submit type, so clicking it triggers form validation and then FormSubmit.
            builder.AddAttribute(22, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(23, "Icon", "save");
            builder.AddAttribute(24, "Text", "Αποθήκευση");
            builder.AddAttribute(25, "Style", "margin-right: 0.5rem");
            builder.AddAttribute(26, "Variant", Variant.Flat);
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(27);
            builder.AddAttribute(28, "ButtonStyle", ButtonStyle.Light);
            builder.AddAttribute(29, "Text", "Άκυρο");
            builder.AddAttribute(30, "Variant", Variant.Flat);
            builder.AddAttribute(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one label/input row inside a region. A null component skips the label's
        /// Component attribute, which links the label to the input with that name.
        /// </summary>
        private static void RenderRow(RenderTreeBuilder builder, int sequence, string label, string component, RenderFragment input)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(2, "class", "row");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-3");
            builder.OpenComponent<RadzenLabel>(5);
            builder.AddAttribute(6, "Text", label);
            if (component != null)
                builder.AddAttribute(7, "Component", component);
            builder.AddAttribute(8, "style", "width: 100%");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-md-5");
            builder.AddContent(11, input);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a fragment that captures value when called but writes back through valueChanged.
        /// ValueExpression tells the form's edit context which user property this box represents.
        /// </summary>
        private RenderFragment TextInput(string name, bool readOnly, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression) => builder =>
        {
            builder.OpenComponent<RadzenTextBox>(0);
            builder.AddAttribute(1, "style", "display: block; width: 100%");
            builder.AddAttribute(2, "Name", name);
            builder.AddAttribute(3, "ReadOnly", readOnly);
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.AddAttribute(6, "ValueExpression", valueExpression);
            builder.CloseComponent();
        };

        /// <summary>
        /// Same binding pattern as TextInput, for bool properties.
        /// </summary>
        private RenderFragment CheckBoxInput(string name, bool value, Action<bool> valueChanged, Expression<Func<bool>> valueExpression) => builder =>
        {
            builder.OpenComponent<RadzenCheckBox<bool>>(0);
            builder.AddAttribute(1, "Name", name);
            builder.AddAttribute(2, "Value", value);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
            builder.AddAttribute(4, "ValueExpression", valueExpression);
            builder.CloseComponent();
        };

        /// <summary>
        /// The multi-select binds to the rolesValues list, not to user.Roles. Changes replace the
        /// list reference, and FormSubmit later folds it into the mask.
        /// </summary>
        private void RenderRolesInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDropDown<IList<int>>>(0);
            builder.AddAttribute(1, "Data", rolesNamesCombo);
            builder.AddAttribute(2, "TextProperty", "Item1");
            builder.AddAttribute(3, "ValueProperty", "Item2");
            builder.AddAttribute(4, "Multiple", true);
            builder.AddAttribute(5, "AllowClear", true);
            builder.AddAttribute(6, "Placeholder", "Επιλέξτε Δικαιώματα");
            builder.AddAttribute(7, "Chips", true);
            builder.AddAttribute(8, "Style", "width: 100%; max-width: 400px;");
            builder.AddAttribute(9, "Value", rolesValues);
            builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<IList<int>>(this, value => rolesValues = value));
            builder.AddAttribute(11, "ValueExpression", (Expression<Func<IList<int>>>)(() => rolesValues));
            builder.CloseComponent();
        }

        /// <summary>
        /// Used twice. Only the ConfirmPassword instance passes compareWithPassword, so only that
        /// field gets the equality check.
        /// </summary>
        private RenderFragment PasswordInput(string name, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression, bool compareWithPassword) => builder =>
        {
            builder.OpenComponent<RadzenPassword>(0);
            builder.AddAttribute(1, "style", "width: 100%");
            builder.AddAttribute(2, "Component", name);
            builder.AddAttribute(3, "Name", name);
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.AddAttribute(6, "ValueExpression", valueExpression);
            builder.CloseComponent();

            builder.OpenComponent<RadzenRequiredValidator>(7);
            builder.AddAttribute(8, "Component", name);
            // Recomputed on each render from the current user. Both password fields are optional
            // until either one has text, and then each becomes required.
            builder.AddAttribute(9, "Visible", !string.IsNullOrEmpty(user.Password) || !string.IsNullOrEmpty(user.ConfirmPassword));
            builder.AddAttribute(10, "style", "position: absolute");
            builder.AddAttribute(11, "Text", "Ο Κωδικός είναι υποχρεωτικός");
            builder.AddAttribute(12, "Popup", true);
            builder.CloseComponent();

            if (compareWithPassword)
            {
                builder.OpenComponent<RadzenCompareValidator>(13);
                // Compares this field against user.Password as read at render time. It appears
                // only once ConfirmPassword has text, so an empty confirmation never triggers a
                // mismatch message.
                builder.AddAttribute(14, "Visible", !string.IsNullOrEmpty(user.ConfirmPassword));
                builder.AddAttribute(15, "Value", (object)user.Password);
                builder.AddAttribute(16, "Component", name);
                builder.AddAttribute(17, "Text", "Οι κωδικοί δεν είναι ίδιοι.");
                builder.AddAttribute(18, "Popup", true);
                builder.AddAttribute(19, "Style", "position: absolute");
                builder.CloseComponent();
            }
        };
    }
}
