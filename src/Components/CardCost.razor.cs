/*
 * Edits a tiered price table held in the Data list of BillingItem rows, each with a Start, an End
 * and a Value. Each row shows Start as read-only text and binds End and Value to numeric inputs
 * that write straight into the item, so the caller's list instance sees every edit. Changing an
 * End runs RecalcStart, which rewrites every Start so each tier begins where the previous one
 * ended. The add and delete buttons grow or shrink the list at its tail. A header row above the
 * list uses the same column classes so its labels line up with the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Billing.Shared.DataTranferObjects;

namespace Billing.Client.Components
{
    public class CardCost: ComponentBase
    {

        /// <summary>
        /// The add, delete and recalc code changes this list in place, so it must be non-null and
        /// support Add and RemoveAt; the parent owns the list and sees the changes without any
        /// callback.
        /// </summary>
        [Parameter]
        public IList<BillingItem> Data { get; set; }

        [Parameter]
        public bool UseDecimal { get; set; }

        [Inject]
        protected NotificationService NotificationService { get; set; }

        /// <summary>
        /// Sequence numbers here are fixed per source position so Blazor can match elements across
        /// renders. The row template reuses the same numbers for every item, which is expected
        /// because each item renders as its own template instance.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenFieldset>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(fieldset =>
            {
                fieldset.OpenElement(2, "div");
                fieldset.AddAttribute(3, "class", "row");
                fieldset.OpenElement(4, "div");
                fieldset.AddAttribute(5, "class", "align-items-center d-flex col-md-3");
                fieldset.OpenComponent<RadzenText>(6);
                fieldset.AddAttribute(7, "Style", "margin-left: 20px; margin-top: 8px;");
                fieldset.AddAttribute(8, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(9, "\r\n                Μεγαλύτερο Από\r\n            ");
                }));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.AddMarkupContent(10, "\r\n        ");
                fieldset.OpenElement(11, "div");
                fieldset.AddAttribute(12, "class", "col-md-3");
                fieldset.OpenComponent<RadzenText>(13);
                fieldset.AddAttribute(14, "Style", "margin-left: 20px; margin-top: 8px;");
                fieldset.AddAttribute(15, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(16, "\r\n                Μέχρι Και\r\n            ");
                }));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.AddMarkupContent(17, "\r\n        ");
                fieldset.OpenElement(18, "div");
                fieldset.AddAttribute(19, "class", "col-md-3");
                fieldset.OpenComponent<RadzenText>(20);
                fieldset.AddAttribute(21, "Style", "margin-left: 20px; margin-top: 8px;");
                fieldset.AddAttribute(22, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(23, "\r\n                Τιμή\r\n            ");
                }));
                fieldset.CloseComponent();
                fieldset.CloseElement();
                fieldset.CloseElement();
                fieldset.AddMarkupContent(24, "\r\n\r\n    ");
                fieldset.OpenComponent<RadzenDataList<BillingItem>>(25);
                fieldset.AddAttribute(26, "AllowPaging", false);
                fieldset.AddAttribute(27, "Data", (IEnumerable<BillingItem>)Data);
                fieldset.AddAttribute(28, "Template", (RenderFragment<BillingItem>)(billingItem => row =>
                {
                    // Both numeric inputs in the row are bounded by their Min and Max to the range
                    // 0 through maxValue.
                    var maxValue = 9999999m;
                    row.OpenElement(29, "div");
                    row.AddAttribute(30, "class", "row");
                    row.OpenElement(31, "div");
                    row.AddAttribute(32, "class", "align-items-center d-flex col-md-3");
                    row.OpenComponent<RadzenText>(33);
                    row.AddAttribute(34, "Name", "StartValue");
                    row.AddAttribute(35, "class", "--rz-base-900");
                    row.AddAttribute(36, "ChildContent", (RenderFragment)(text =>
                    {
                        // Start is display-only here; it changes only when OnClick adds a row and
                        // when RecalcStart runs.
                        text.AddContent(37, GetFormattedValue(billingItem.Start));
                        text.AddMarkupContent(38, " -\r\n                ");
                    }));
                    row.CloseComponent();
                    row.CloseElement();
                    row.AddMarkupContent(39, "\r\n            ");
                    row.OpenElement(40, "div");
                    row.AddAttribute(41, "class", "col-md-3");
                    row.OpenComponent<RadzenNumeric<decimal>>(42);
                    row.AddAttribute(43, "ShowUpDown", false);
                    row.AddAttribute(44, "Name", "EndValue");
                    row.AddAttribute(45, "Min", (decimal?)0m);
                    row.AddAttribute(46, "Max", (decimal?)maxValue);
                    row.AddAttribute(47, "Format", "0.00");
                    row.AddAttribute(48, "Style", "width: 100%; background-color: rgba(0, 0, 0, 0.03); border-radius: 5px; border: 1px none #bdbdbd; border-bottom: 0px dotted #bdbdbd; vertical-align: middle; visibility: visible; float: none; text-align: center; text-transform: none; font-style: normal");
                    // Change is what keeps the tiers contiguous: editing an End recalculates all
                    // Starts, while ValueChanged below only stores the new End.
                    row.AddAttribute(49, "Change", EventCallback.Factory.Create<decimal>(this, NumericEndChange));
                    row.AddAttribute(50, "Value", billingItem.End);
                    row.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => billingItem.End = value));
                    // ValueExpression names the bound property for form validation and, together
                    // with Value and ValueChanged, makes this a two-way binding.
                    row.AddAttribute(52, "ValueExpression", (Expression<Func<decimal>>)(() => billingItem.End));
                    row.CloseComponent();
                    row.CloseElement();
                    row.AddMarkupContent(53, "\r\n            ");
                    row.OpenElement(54, "div");
                    row.AddAttribute(55, "class", "col-md-3");
                    row.OpenComponent<RadzenNumeric<decimal>>(56);
                    row.AddAttribute(57, "Placeholder", "300");
                    row.AddAttribute(58, "TextAlign", TextAlign.Right);
                    row.AddAttribute(59, "Style", "width: 100%");
                    row.AddAttribute(60, "Min", (decimal?)0m);
                    row.AddAttribute(61, "Max", (decimal?)maxValue);
                    // The arrows change the price in steps of 0.5.
                    row.AddAttribute(62, "Step", "0.5");
                    row.AddAttribute(63, "Format", "0.00");
                    row.AddAttribute(64, "Name", "Cost");
                    row.AddAttribute(65, "Value", billingItem.Value);
                    // Editing the price does not trigger RecalcStart, since Value plays no part in
                    // the tier bounds.
                    row.AddAttribute(66, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => billingItem.Value = value));
                    row.AddAttribute(67, "ValueExpression", (Expression<Func<decimal>>)(() => billingItem.Value));
                    row.CloseComponent();
                    row.CloseElement();
                    row.CloseElement();
                }));
                fieldset.CloseComponent();
                fieldset.AddMarkupContent(68, "\r\n\r\n");
                fieldset.OpenComponent<RadzenStack>(69);
                fieldset.AddAttribute(70, "Orientation", Orientation.Horizontal);
                fieldset.AddAttribute(71, "AlignItems", AlignItems.Center);
                fieldset.AddAttribute(72, "Gap", "1rem");
                fieldset.AddAttribute(73, "Wrap", FlexWrap.Wrap);
                fieldset.AddAttribute(74, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(75);
                    buttons.AddAttribute(76, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnClick("addrow")));
                    buttons.AddAttribute(77, "Icon", "add");
                    buttons.AddAttribute(78, "ButtonStyle", ButtonStyle.Primary);
                    buttons.AddAttribute(79, "Size", ButtonSize.Large);
                    buttons.CloseComponent();
                    buttons.AddMarkupContent(80, "\r\n    ");
                    buttons.OpenComponent<RadzenButton>(81);
                    buttons.AddAttribute(82, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnClick("delrow")));
                    buttons.AddAttribute(83, "Icon", "delete");
                    buttons.AddAttribute(84, "ButtonStyle", ButtonStyle.Primary);
                    buttons.AddAttribute(85, "Size", ButtonSize.Large);
                    buttons.CloseComponent();
                }));
                fieldset.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Handles both toolbar buttons by a command string; a string matching neither case does
        /// nothing.
        /// </summary>
        private async Task OnClick(string text)
        {
            switch (text)
            {
                case "addrow":
                    if (Data.Count == 0)
                    {
                        Data.Add(new BillingItem());
                    }
                    else
                    {
                        // A new tier starts at the last tier's End, with End preset to 99999999.
                        // For example, after a last row ending at 250, the new row gets Start 250.
                        Data.Add(new BillingItem{
                            Start = Data[Data.Count - 1].End,
                            End = 99999999
                        });
                    }

                    break;
                // Removes only the last tier, so the remaining tiers stay contiguous without a
                // recalculation; on an empty list this does nothing.
                case "delrow":
                    if (Data.Count > 0)
                    {
                        Data.RemoveAt(Data.Count - 1);
                    }
                break;
            }
        }

        /// <summary>
        /// Walks the rows in order, giving each row the previous row's End as its Start and giving
        /// the first row 0. For Ends of 100, 250 and 500, the Starts become 0, 100 and 250; any
        /// Start a row had before is overwritten.
        /// </summary>
        protected void RecalcStart() 
        {
            if (Data.Count > 0)
            {
                var startval = 0m;

                for (int i = 0; i < Data.Count; i++)
                {
                    var item = Data[i];
                    item.Start = startval;
                    startval = item.End;
                }
            }
        }

        /// <summary>
        /// The new End passed in args is not used; RecalcStart reads the End values from the items
        /// themselves.
        /// </summary>
        protected async Task NumericEndChange(decimal args)
        {
            RecalcStart();
        }

        protected string GetFormattedValue(decimal value)
        {
            // Formats with two decimals in the current culture; for example, 12.5 becomes 12.50
            // using the culture's decimal separator, which may be a comma.
            return value.ToString("0.00");
        }

    }
}
