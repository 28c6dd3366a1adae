/*
 * Shows a fixed loading indicator: a centered chase animation of six dots followed by a bold
 * caption. It has no parameters, state or events, so its look comes entirely from the sk-chase
 * stylesheet classes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Billing.Client.Helpers
{
    public class SpinnerChase : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both blocks are constant markup, so every render produces identical output.
            builder.AddMarkupContent(0, "<div class=\"sk-chase sk-center\" b-vey3hdvr4w><div class=\"sk-chase-dot\" b-vey3hdvr4w></div>\r\n        <div class=\"sk-chase-dot\" b-vey3hdvr4w></div>\r\n        <div class=\"sk-chase-dot\" b-vey3hdvr4w></div>\r\n        <div class=\"sk-chase-dot\" b-vey3hdvr4w></div>\r\n        <div class=\"sk-chase-dot\" b-vey3hdvr4w></div>\r\n        <div class=\"sk-chase-dot\" b-vey3hdvr4w></div></div>\r\n\r\n");
            builder.AddMarkupContent(1, "<div class=\"h3 text-center\" b-vey3hdvr4w><strong b-vey3hdvr4w>Φορτώνει...</strong></div>");
        }
    }
}
