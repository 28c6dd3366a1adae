// Part of the stand-in for the real billing API server: sign-in, registration and token refresh.
using Billing.Shared.DataTranferObjects;

namespace Billing.Server
{
    /// <summary>The three routes that need no token.</summary>
    public static class AuthEndpoints
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapPost("accounts/login", (UserForAuthenticationDto body, Store store, TokenService tokens) =>
            {
                lock (store.Sync)
                {
                    var user = store.Data.Users.FirstOrDefault(u =>
                        string.Equals(u.UserName, body?.UserName?.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (user == null || !TokenService.CheckPassword(user, body.Password))
                        return Failed("Λάθος όνομα χρήστη ή κωδικός πρόσβασης.");
                    if (!user.IsAuthorized)
                        return Failed("Ο λογαριασμός δεν έχει εγκριθεί. Επικοινωνήστε με τον διαχειριστή.");
                    return Results.Ok(Issue(user, store, tokens));
                }
            });

            api.MapPost("accounts/registration", (UserForRegistrationDto body, Store store) =>
            {
                lock (store.Sync)
                {
                    var errors = new List<string>();
                    if (string.IsNullOrWhiteSpace(body?.UserName)) errors.Add("Το όνομα χρήστη είναι υποχρεωτικό.");
                    else if (store.Data.Users.Any(u => string.Equals(u.UserName, body.UserName.Trim(), StringComparison.OrdinalIgnoreCase)))
                        errors.Add($"Το όνομα χρήστη «{body.UserName.Trim()}» χρησιμοποιείται ήδη.");
                    if (string.IsNullOrEmpty(body?.Password)) errors.Add("Ο κωδικός πρόσβασης είναι υποχρεωτικός.");
                    else if (body.Password != body.ConfirmPassword) errors.Add("Οι κωδικοί πρόσβασης δεν ταιριάζουν.");
                    if (body?.OrganizationId is int org && store.Data.Organizations.All(o => o.id != org.ToString()))
                        errors.Add("Ο φορέας δεν υπάρχει.");
                    if (errors.Count > 0)
                        return Results.BadRequest(new RegistrationResponseDto { IsSuccessfulRegistration = false, Errors = errors });

                    // A registered user waits for an administrator to authorize the account.
                    var user = new UserRecord
                    {
                        Id = Store.NextId(store.Data.Users, u => u.Id),
                        UserName = body.UserName.Trim(),
                        Name = body.Name,
                        Email = body.Email,
                        OrganizationId = body.OrganizationId,
                        DateCreated = DateTime.UtcNow
                    };
                    user.PasswordHash = TokenService.HashPassword(user, body.Password);
                    store.Data.Users.Add(user);
                    return Results.Created($"/api/users/{user.Id}", new RegistrationResponseDto { IsSuccessfulRegistration = true, Errors = [] });
                }
            });

            api.MapPost("token/refresh", (RefreshTokenDto body, Store store, TokenService tokens) =>
            {
                lock (store.Sync)
                {
                    var id = string.IsNullOrEmpty(body?.Token) ? null : tokens.UserIdOf(body.Token);
                    var user = store.Data.Users.FirstOrDefault(u => u.Id == id);
                    if (user == null || !user.IsAuthorized || string.IsNullOrEmpty(body.RefreshToken)
                        || user.RefreshToken != body.RefreshToken || user.RefreshTokenExpiry < DateTime.UtcNow)
                        return Failed("Μη έγκυρο διακριτικό ανανέωσης.");
                    return Results.Ok(Issue(user, store, tokens));
                }
            });
        }

        private static AuthResponseDto Issue(UserRecord user, Store store, TokenService tokens) => new()
        {
            IsAuthSuccessful = true,
            Token = tokens.CreateToken(user),
            RefreshToken = TokenService.NewRefreshToken(user),
            Name = user.Name,
            Id = user.Id,
            OrganizationName = store.OrganizationName(user.OrganizationId)
        };

        private static IResult Failed(string message) =>
            Results.BadRequest(new AuthResponseDto { IsAuthSuccessful = false, ErrorMessage = message });
    }
}
