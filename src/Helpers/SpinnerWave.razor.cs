/*
 * Shows a fixed loading indicator like SpinnerChase, but with a five-bar wave wrapped in a
 * modal-overlay element and the same bold caption placed after that wrapper; it takes no
 * parameters and holds no state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Billing.Client.Helpers
{
    public class SpinnerWave : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"modal-overlay\" b-vxqt9vacfc><div class=\"sk-wave sk-center\" b-vxqt9vacfc><div class=\"sk-wave-rect\" b-vxqt9vacfc></div>\r\n        <div class=\"sk-wave-rect\" b-vxqt9vacfc></div>\r\n        <div class=\"sk-wave-rect\" b-vxqt9vacfc></div>\r\n        <div class=\"sk-wave-rect\" b-vxqt9vacfc></div>\r\n        <div class=\"sk-wave-rect\" b-vxqt9vacfc></div></div></div>\r\n\r\n");
            builder.AddMarkupContent(1, "<div class=\"h3 text-center\" b-vxqt9vacfc><strong b-vxqt9vacfc>Φορτώνει...</strong></div>");
        }
    }
}
