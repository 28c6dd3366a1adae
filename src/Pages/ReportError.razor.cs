/*
 * Shows an error page built from two route values: an integer code and a description. The int
 * constraint means a URL whose code segment is not an integer does not match this route at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Billing.Client.Pages
{
    /// <summary>
    ///     Page to launch in case of an application error
    /// </summary>
    [Route("/reportError/{errorCode:int}/{errorDescription}")]
    public class ReportError : ComponentBase
    {
        [Parameter]
        public int ErrorCode { get; set; }

        [Parameter]
        public string ErrorDescription { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h3");
            builder.AddMarkupContent(1, "\r\n    The error with the ");
            // Both route values are added with AddContent, which encodes them as text. Any markup
            // in the description therefore shows up literally instead of being rendered as HTML.
            builder.AddContent(2, ErrorCode);
            builder.AddContent(3, " code and ");
            builder.AddContent(4, ErrorDescription);
            builder.AddMarkupContent(5, " description has been reported.\r\n");
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n");
            // The link points to the root route, which is the home page.
            builder.AddMarkupContent(7, "<p>\r\n    Click <a href=\"/\">here</a> to navigate to the Home page.\r\n</p>");
        }
    }
}
