/*
 * Shows the signed-in user's name, surname, organization and the seconds until token expiry.
 * OnInitializedAsync reads the authentication state once and stores the text fields. The
 * organization comes from the authentication service's AuthUser at each render. Any exception
 * during loading is only written to the console, and fields not yet set stay null and render
 * empty.
 */
using Billing.Client.HttpRepository;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

using System;
using System.Security.Claims;

namespace Billing.Client.Pages.Users;

[Authorize]
[Route("/profile")]
public class Profile : ComponentBase
{
    [Inject]
    private IAuthenticationService AuthenticationService { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    private string? authMessage;
    private string? surname;
    private string? expirationTime;
    private string? organizationName;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h1>Πληροφορίες Χρήστη</h1>\r\n\r\n");

        builder.OpenElement(1, "p");
        builder.AddContent(2, authMessage);
        builder.CloseElement();

        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "p");
        builder.AddContent(5, surname);
        builder.CloseElement();

        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenElement(7, "p");
        builder.AddContent(8, GetOrganization());
        builder.CloseElement();

        builder.AddMarkupContent(9, "\r\n\r\n\r\n");

        builder.OpenElement(10, "p");
        builder.AddContent(11, "Exp Seconds: ");
        builder.AddContent(12, expirationTime);
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            var tempUser = authState.User;

            if (tempUser.Identity != null && tempUser.Identity.IsAuthenticated)
            {
                // A null name becomes an empty string, so the paragraph renders empty rather than
                // receiving null content.
                authMessage = $"{tempUser.Identity.Name ?? ""}";
                var userSurname = tempUser.FindFirst(c => c.Type ==
                    ClaimTypes.Surname);

                if (userSurname != null)
                {
                    surname = userSurname.Value;
                }

                // Each claim is optional: a missing surname or exp claim leaves its field null and
                // its paragraph empty.
                var exp = tempUser.FindFirst(c => c.Type.Equals("exp"));
                if (exp != null)
                {
                    // exp holds Unix seconds. For example, exp 1,000,100 against a current time of
                    // 1,000,000 stores "100". Convert.ToInt64 throws on non-numeric text, and the
                    // catch block below logs that.
                    var expTime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(exp.Value));
                    var now = DateTime.UtcNow;
                    var timeLeft = expTime - now;
                    expirationTime = timeLeft.TotalSeconds.ToString();
                }
            }
            else
            {
                authMessage = "Ο Χρήστης δεν ειναι ταυτοποιημένος.";
            }
        }
        catch (Exception ex)
        {
            // The page still renders after an error, showing whatever fields were set before it.
            Console.WriteLine("Profile Error:" + ex.ToString());
        }
    }

    /// <summary>
    /// Read during rendering rather than stored, so it reflects AuthUser as it is at each render.
    /// It returns an empty string when no user is held.
    /// </summary>
    protected string GetOrganization()
    {
        if (AuthenticationService.AuthUser != null)
        {
            return AuthenticationService.AuthUser.OrganizationName;
        }
        return string.Empty;
    }
}
