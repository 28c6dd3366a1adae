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
    /// <summary>
    /// Editor for tiered price bands. Each row runs from Start, which is exclusive ("greater
    /// than"), up to End, which is inclusive, at the given cost. The list is changed in place, so
    /// the parent sees every edit.
    /// </summary>
    public class CardCost: ComponentBase
    {

        [Parameter]
        public IList<BillingItem> Data { get; set; }

        [Parameter]
        public bool UseDecimal { get; set; }

        [Inject]
        protected NotificationService NotificationService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<RadzenFieldset>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(2, "div");
                __builder2.AddAttribute(3, "class", "row");
                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", "align-items-center d-flex col-md-3");
                __builder2.OpenComponent<RadzenText>(6);
                __builder2.AddAttribute(7, "Style", "margin-left: 20px; margin-top: 8px;");
                __builder2.AddAttribute(8, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(9, "\r\n                Μεγαλύτερο Από\r\n            ");
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(10, "\r\n        ");
                __builder2.OpenElement(11, "div");
                __builder2.AddAttribute(12, "class", "col-md-3");
                __builder2.OpenComponent<RadzenText>(13);
                __builder2.AddAttribute(14, "Style", "margin-left: 20px; margin-top: 8px;");
                __builder2.AddAttribute(15, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(16, "\r\n                Μέχρι Και\r\n            ");
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(17, "\r\n        ");
                __builder2.OpenElement(18, "div");
                __builder2.AddAttribute(19, "class", "col-md-3");
                __builder2.OpenComponent<RadzenText>(20);
                __builder2.AddAttribute(21, "Style", "margin-left: 20px; margin-top: 8px;");
                __builder2.AddAttribute(22, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddMarkupContent(23, "\r\n                Τιμή\r\n            ");
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(24, "\r\n\r\n    ");
                __builder2.OpenComponent<RadzenDataList<BillingItem>>(25);
                __builder2.AddAttribute(26, "AllowPaging", false);
                __builder2.AddAttribute(27, "Data", (IEnumerable<BillingItem>)Data);
                __builder2.AddAttribute(28, "Template", (RenderFragment<BillingItem>)(billingItem => __builder3 =>
                {
                    // Upper bound for both inputs. A row added by the add button gets End =
                    // 99999999, which is above this bound, so the input limits that value once it
                    // is edited.
                    var maxValue = 9999999m;
                    __builder3.OpenElement(29, "div");
                    __builder3.AddAttribute(30, "class", "row");
                    __builder3.OpenElement(31, "div");
                    __builder3.AddAttribute(32, "class", "align-items-center d-flex col-md-3");
                    __builder3.OpenComponent<RadzenText>(33);
                    __builder3.AddAttribute(34, "Name", "StartValue");
                    __builder3.AddAttribute(35, "class", "--rz-base-900");
                    __builder3.AddAttribute(36, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        // Start is read-only text because RecalcStart derives it from the previous
                        // row's End.
                        __builder4.AddContent(37, GetFormattedValue(billingItem.Start));
                        __builder4.AddMarkupContent(38, " -\r\n                ");
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(39, "\r\n            ");
                    __builder3.OpenElement(40, "div");
                    __builder3.AddAttribute(41, "class", "col-md-3");
                    __builder3.OpenComponent<RadzenNumeric<decimal>>(42);
                    __builder3.AddAttribute(43, "ShowUpDown", false);
                    __builder3.AddAttribute(44, "Name", "EndValue");
                    __builder3.AddAttribute(45, "Min", (decimal?)0m);
                    __builder3.AddAttribute(46, "Max", (decimal?)maxValue);
                    __builder3.AddAttribute(47, "Format", "0.00");
                    __builder3.AddAttribute(48, "Style", "width: 100%; background-color: rgba(0, 0, 0, 0.03); border-radius: 5px; border: 1px none #bdbdbd; border-bottom: 0px dotted #bdbdbd; vertical-align: middle; visibility: visible; float: none; text-align: center; text-transform: none; font-style: normal");
                    // Any change to an upper limit updates every Start. For example, with Ends of
                    // 100 and 250, the Starts become 0 and 100.
                    __builder3.AddAttribute(49, "Change", EventCallback.Factory.Create<decimal>(this, NumericEndChange));
                    __builder3.AddAttribute(50, "Value", billingItem.End);
                    __builder3.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => billingItem.End = value));
                    __builder3.AddAttribute(52, "ValueExpression", (Expression<Func<decimal>>)(() => billingItem.End));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(53, "\r\n            ");
                    __builder3.OpenElement(54, "div");
                    __builder3.AddAttribute(55, "class", "col-md-3");
                    __builder3.OpenComponent<RadzenNumeric<decimal>>(56);
                    // Placeholder text only; the bound value is still 0 until the user edits it.
                    __builder3.AddAttribute(57, "Placeholder", "300");
                    __builder3.AddAttribute(58, "TextAlign", TextAlign.Right);
                    __builder3.AddAttribute(59, "Style", "width: 100%");
                    __builder3.AddAttribute(60, "Min", (decimal?)0m);
                    __builder3.AddAttribute(61, "Max", (decimal?)maxValue);
                    __builder3.AddAttribute(62, "Step", "0.5");
                    __builder3.AddAttribute(63, "Format", "0.00");
                    __builder3.AddAttribute(64, "Name", "Cost");
                    __builder3.AddAttribute(65, "Value", billingItem.Value);
                    __builder3.AddAttribute(66, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => billingItem.Value = value));
                    __builder3.AddAttribute(67, "ValueExpression", (Expression<Func<decimal>>)(() => billingItem.Value));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(68, "\r\n\r\n");
                __builder2.OpenComponent<RadzenStack>(69);
                __builder2.AddAttribute(70, "Orientation", Orientation.Horizontal);
                __builder2.AddAttribute(71, "AlignItems", AlignItems.Center);
                __builder2.AddAttribute(72, "Gap", "1rem");
                __builder2.AddAttribute(73, "Wrap", FlexWrap.Wrap);
                __builder2.AddAttribute(74, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<RadzenButton>(75);
                    __builder3.AddAttribute(76, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnClick("addrow")));
                    __builder3.AddAttribute(77, "Icon", "add");
                    __builder3.AddAttribute(78, "ButtonStyle", ButtonStyle.Primary);
                    __builder3.AddAttribute(79, "Size", ButtonSize.Large);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(80, "\r\n    ");
                    __builder3.OpenComponent<RadzenButton>(81);
                    __builder3.AddAttribute(82, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnClick("delrow")));
                    __builder3.AddAttribute(83, "Icon", "delete");
                    __builder3.AddAttribute(84, "ButtonStyle", ButtonStyle.Primary);
                    __builder3.AddAttribute(85, "Size", ButtonSize.Large);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Rows are only added or removed at the end, which keeps Start equal to the previous End
        /// without a full recalculation.
        /// </summary>
        private async Task OnClick(string text)
        {
            switch (text)
            {
                case "addrow":
                    // The first row starts with default values, so both Start and End are 0.
                    if (Data.Count == 0)
                    {
                        Data.Add(new BillingItem());
                    }
                    else
                    {
                        // A new row continues from where the last one ends. For example, if the
                        // last End is 250, the new row covers 250 to 99999999.
                        Data.Add(new BillingItem{
                            Start = Data[Data.Count - 1].End,
                            End = 99999999
                        });
                    }

                    break;
                case "delrow":
                    // Deleting from an empty list does nothing, so the button needs no guard.
                    if (Data.Count > 0)
                    {
                        Data.RemoveAt(Data.Count - 1);
                    }
                break;
            }
        }

        /// <summary>
        /// Chains the bands: the first starts at 0 and each following Start equals the previous
        /// End. Ends are not reordered or checked, so unsorted Ends give overlapping bands.
        /// </summary>
        protected void RecalcStart() 
        {
            if (Data.Count > 0)
            {
                var startval = (decimal)0;

                for (int i = 0; i < Data.Count; i++)
                {
                    var item = Data[i];
                    item.Start = startval;
                    startval = item.End;
                }
            }
        }

        protected async Task NumericEndChange(decimal args)
        {
            RecalcStart();
        }

        protected string GetFormattedValue(decimal value)
        {
            return value.ToString("0.00");
        }

    }
}
