/*
 * Shows the current user's claims on demand. Nothing is loaded at startup; pressing the button
 * runs GetClaimsPrincipalData, which reads the authentication state and fills the fields that
 * BuildRenderTree prints, and the event callback's re-render then shows them. For an authenticated
 * user it lists every claim, the surname claim and the seconds left until the exp claim's time.
 */
using Billing.Client.HttpRepository;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.Tokens;

using System.Security.Claims;

namespace Billing.Client.Pages.Users;

[Authorize]
[Route("/claims")]
public class ClaimsPrincipalData : ComponentBase
{
    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    /// <summary>
    /// Starts as an empty sequence rather than null, so the Count check in BuildRenderTree runs
    /// before the button is first pressed.
    /// </summary>
    private IEnumerable<Claim> claims = Enumerable.Empty<Claim>();
    private string authMessage;
    private string surname;
    private string expirationTime;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h1>ClaimsPrincipal Data</h1>\r\n\r\n");

        builder.OpenElement(1, "button");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetClaimsPrincipalData));
        builder.AddContent(3, "Get ClaimsPrincipal Data");
        builder.CloseElement();

        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenElement(5, "p");
        builder.AddContent(6, authMessage);
        builder.CloseElement();

        if (claims.Count() > 0)
        {
            builder.OpenElement(7, "ul");
            // Every list item reuses sequence numbers 8 to 11, the usual pattern inside a loop,
            // and Blazor matches the items by position.
            foreach (var claim in claims)
            {
                builder.OpenElement(8, "li");
                builder.AddContent(9, claim.Type);
                builder.AddContent(10, ": ");
                builder.AddContent(11, claim.Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(12, "p");
        builder.AddContent(13, surname);
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n\r\n");

        builder.OpenElement(15, "p");
        builder.AddContent(16, "Exp Seconds: ");
        builder.AddContent(17, expirationTime);
        builder.CloseElement();
    }

    private async Task GetClaimsPrincipalData()
    {
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var tempUser = authState.User;

        if (tempUser.Identity != null && tempUser.Identity.IsAuthenticated)
        {
            authMessage = $"{tempUser.Identity.Name} is authenticated.";
            claims = tempUser.Claims;
            surname = tempUser.FindFirst(c => c.Type ==
                ClaimTypes.Surname)?.Value;
            // exp is read as Unix seconds, and subtracting the current UTC time gives the
            // remaining lifetime. For example, exp 1,000,100 with now at 1,000,000 gives 100, and
            // a past exp gives a negative number.
            var exp = Convert.ToInt64(tempUser.FindFirst(c => c.Type.Equals("exp")).Value);
            var expTime = DateTimeOffset.FromUnixTimeSeconds(exp);
            var now = DateTime.UtcNow;
            var timeLeft = expTime - now;
            expirationTime = timeLeft.TotalSeconds.ToString();
        }
        else
        {
            // claims, surname and expirationTime keep whatever an earlier authenticated press
            // stored.
            authMessage = "The user is NOT authenticated.";
        }
    }
}
