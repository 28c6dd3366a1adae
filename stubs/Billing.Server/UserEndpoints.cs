// Part of the stand-in for the real billing API server: the users store and its export.
using Billing.Shared.DataTranferObjects;

namespace Billing.Server
{
    /// <summary>Users: administrators see everyone, the others their own organization only.</summary>
    public static class UserEndpoints
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("users", (string usernameprefix, int? orgid, UserRecord me, Store store) =>
            {
                lock (store.Sync) return Results.Ok(Filter(store, me, usernameprefix, orgid).Select(ToDto).ToList());
            });

            // Query names as the client sends them: id carries the user-name filter, date_created the organization.
            api.MapGet("users/export", (string type, string id, int? date_created, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    return Exports.File(type, "users", Filter(store, me, id, date_created).ToList(), ExportColumns(store));
                }
            });

            api.MapGet("users/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var u = Visible(store, me, id);
                    return u == null ? Access.NotFound("ο χρήστης") : Results.Ok(ToDto(u));
                }
            });

            api.MapPost("users", (UserDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    if (!me.IsAnyAdmin()) return Access.Forbidden();
                    var name = body.UserName?.Trim();
                    if (string.IsNullOrEmpty(name)) return Access.Error(400, "Το όνομα χρήστη είναι υποχρεωτικό.");
                    if (store.Data.Users.Any(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase)))
                        return Access.Error(400, $"Το όνομα χρήστη «{name}» χρησιμοποιείται ήδη.");
                    // Office administrators see no password fields: such a user gets one from an administrator later.
                    bool noPassword = string.IsNullOrEmpty(body.Password) && string.IsNullOrEmpty(body.ConfirmPassword);
                    var error = noPassword ? null : PasswordError(body);
                    if (error != null) return Access.Error(400, error);
                    var user = new UserRecord { Id = Store.NextId(store.Data.Users, u => u.Id), UserName = name, DateCreated = DateTime.UtcNow };
                    // The dialog has no organization field: a new user joins the creator's organization.
                    body.OrganizationId ??= me.OrganizationId;
                    error = Apply(store, me, user, body);
                    if (error != null) return Access.Error(400, error);
                    if (!noPassword) user.PasswordHash = TokenService.HashPassword(user, body.Password);
                    store.Data.Users.Add(user);
                    return Results.Created($"/api/users/{user.Id}", ToDto(user));
                }
            });

            api.MapPut("users/{id:int}", (int id, UserDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = Visible(store, me, id);
                    if (user == null) return Access.NotFound("ο χρήστης");
                    if (!CanManage(me, user)) return Access.Forbidden();
                    var error = Apply(store, me, user, body);
                    return error != null ? Access.Error(400, error) : Results.Ok(ToDto(user));
                }
            });

            api.MapPut("users/{id:int}/password", (int id, UserDto body, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = Visible(store, me, id);
                    if (user == null) return Access.NotFound("ο χρήστης");
                    if (user.Id != me.Id && !CanManage(me, user)) return Access.Forbidden();
                    var error = PasswordError(body);
                    if (error != null) return Access.Error(400, error);
                    user.PasswordHash = TokenService.HashPassword(user, body.Password);
                    user.RefreshToken = null;
                    return Results.NoContent();
                }
            });

            api.MapDelete("users/{id:int}", (int id, UserRecord me, Store store) =>
            {
                lock (store.Sync)
                {
                    var user = Visible(store, me, id);
                    if (user == null) return Access.NotFound("ο χρήστης");
                    if (!CanManage(me, user)) return Access.Forbidden();
                    if (user.Id == me.Id) return Access.Error(400, "Δεν μπορείτε να διαγράψετε τον δικό σας λογαριασμό.");
                    store.Data.Users.Remove(user);
                    return Results.NoContent();
                }
            });
        }

        private static (string, Func<UserRecord, object>)[] ExportColumns(Store store) =>
        [
            ("Id", u => u.Id), ("UserName", u => u.UserName),
            ("Name", u => u.Name), ("Email", u => u.Email),
            ("Phone", u => u.Phone), ("City", u => u.City),
            ("OrganizationId", u => u.OrganizationId),
            ("Organization", u => store.OrganizationName(u.OrganizationId)),
            ("IsAuthorized", u => u.IsAuthorized), ("IsAdmin", u => u.IsAdmin),
            ("Roles", u => u.Roles), ("DateCreated", u => u.DateCreated)
        ];

        private static IEnumerable<UserRecord> Filter(Store store, UserRecord me, string prefix, int? org) =>
            store.Data.Users
                .Where(u => me.IsAdmin || u.OrganizationId == me.OrganizationId)
                .Where(u => org is not > 0 || u.OrganizationId == org)
                .Where(u => u.UserName.Starts(prefix))
                .OrderBy(u => u.UserName, StringComparer.CurrentCultureIgnoreCase);

        private static UserRecord Visible(Store store, UserRecord me, int id) =>
            store.Data.Users.FirstOrDefault(u => u.Id == id && (me.IsAdmin || u.OrganizationId == me.OrganizationId));

        /// <summary>Administrators manage everyone; office administrators the non-administrators of their organization.</summary>
        private static bool CanManage(UserRecord me, UserRecord user) =>
            me.IsAdmin || (me.IsOfficeAdmin() && user.OrganizationId == me.OrganizationId && !user.IsAdmin);

        private static string PasswordError(UserDto body) =>
            string.IsNullOrEmpty(body.Password) ? "Ο κωδικός πρόσβασης είναι υποχρεωτικός."
            : body.Password != body.ConfirmPassword ? "Οι κωδικοί πρόσβασης δεν ταιριάζουν."
            : body.Password.Length < 6 ? "Ο κωδικός πρόσβασης πρέπει να έχει τουλάχιστον 6 χαρακτήρες." : null;

        /// <summary>Copies the editable fields; only an administrator sets IsAdmin or another organization.</summary>
        private static string Apply(Store store, UserRecord me, UserRecord user, UserDto body)
        {
            int? org = me.IsAdmin ? body.OrganizationId : me.OrganizationId;
            if (org != null && store.Data.Organizations.All(o => o.id != org.ToString())) return "Ο φορέας δεν υπάρχει.";
            if (user.Id == me.Id && (!body.IsAuthorized || (me.IsAdmin && !body.IsAdmin)))
                return "Δεν μπορείτε να αφαιρέσετε δικαιώματα από τον δικό σας λογαριασμό.";
            (user.Name, user.Email, user.Phone, user.Address, user.City, user.Country, user.ZipCode) =
                (body.Name, body.Email, body.Phone, body.Address, body.City, body.Country, body.ZipCode);
            (user.IsAuthorized, user.Roles, user.OrganizationId) = (body.IsAuthorized, body.Roles & 3, org);
            if (me.IsAdmin) user.IsAdmin = body.IsAdmin;
            return null;
        }

        private static UserDto ToDto(UserRecord u)
        {
            var dto = Store.Copy<UserDto>(u);
            dto.Password = dto.ConfirmPassword = null;
            return dto;
        }
    }
}
