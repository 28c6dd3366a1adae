// Part of the stand-in for the real billing API server: JWT issuing and password hashing.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;

namespace Billing.Server
{
    /// <summary>Signs the short-lived access tokens and keeps the refresh-token rule.</summary>
    public sealed class TokenService
    {
        private readonly SymmetricSecurityKey key;
        private readonly string issuer, audience;
        private readonly int minutes;
        private static readonly PasswordHasher<UserRecord> Hasher = new();

        public TokenService(IConfiguration config)
        {
            key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Jwt:Key"]));
            issuer = config["Jwt:Issuer"];
            audience = config["Jwt:Audience"];
            minutes = config.GetValue("Jwt:Minutes", 5);
        }

        /// <summary>Validation of incoming tokens; claim types stay the full ClaimTypes URIs.</summary>
        public TokenValidationParameters Validation(bool checkLifetime) => new()
        {
            ValidateIssuer = true,
            ValidIssuer = issuer,
            ValidateAudience = true,
            ValidAudience = audience,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = key,
            ValidateLifetime = checkLifetime,
            ClockSkew = TimeSpan.FromSeconds(30),
            NameClaimType = ClaimTypes.Name,
            RoleClaimType = ClaimTypes.Role
        };

        /// <summary>The roles of a stored user (the values of the client's UserAuthHelper).</summary>
        public static IEnumerable<string> Roles(UserRecord user)
        {
            if (user.IsAdmin) yield return "Administrator";
            if ((user.Roles & 2) == 2) { yield return "kyd_admin"; yield return "pelmelor_admin"; }
            if ((user.Roles & 1) == 1) { yield return "kyd_employee"; yield return "pelmelor_employee"; }
            yield return "Viewer";
        }

        /// <summary>A signed JWT whose payload keys are the full ClaimTypes URIs, plus exp.</summary>
        public string CreateToken(UserRecord user)
        {
            var claims = new List<Claim>
            {
                new(ClaimTypes.Name, user.UserName),
                new(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new(ClaimTypes.Surname, user.Name ?? "")
            };
            claims.AddRange(Roles(user).Select(r => new Claim(ClaimTypes.Role, r)));
            var token = new JwtSecurityToken(issuer, audience, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(minutes),
                new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            var handler = new JwtSecurityTokenHandler();
            handler.OutboundClaimTypeMap.Clear();
            return handler.WriteToken(token);
        }

        /// <summary>Stores and returns a fresh refresh token for the user (valid 7 days).</summary>
        public static string NewRefreshToken(UserRecord user)
        {
            user.RefreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            user.RefreshTokenExpiry = DateTime.UtcNow.AddDays(7);
            return user.RefreshToken;
        }

        /// <summary>The user id of a token signed here, expired or not; null when it is not ours.</summary>
        public int? UserIdOf(string token)
        {
            try
            {
                var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
                var principal = handler.ValidateToken(token, Validation(false), out _);
                return int.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : null;
            }
            catch (Exception e) when (e is SecurityTokenException or ArgumentException)
            {
                return null;
            }
        }

        public static string HashPassword(UserRecord user, string password) => Hasher.HashPassword(user, password);

        public static bool CheckPassword(UserRecord user, string password) =>
            !string.IsNullOrEmpty(user.PasswordHash) && !string.IsNullOrEmpty(password)
            && Hasher.VerifyHashedPassword(user, user.PasswordHash, password) != PasswordVerificationResult.Failed;
    }
}
