// Part of the stand-in for the real billing API server: hosting, authentication and the route map.
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;

namespace Billing.Server
{
    /// <summary>Starts the stand-in: the client's files at "/" and the API under "/api".</summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Serve the client's static web assets from the build output in every environment.
            builder.WebHost.UseStaticWebAssets();

            var tokens = new TokenService(builder.Configuration);
            builder.Services.AddSingleton(tokens);
            builder.Services.AddSingleton(sp => Store.Load(sp.GetRequiredService<IWebHostEnvironment>().ContentRootPath));
            builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
            {
                o.MapInboundClaims = false;
                o.TokenValidationParameters = tokens.Validation(true);
            });
            builder.Services.AddAuthorization();

            var app = builder.Build();
            app.UseBlazorFrameworkFiles();
            app.UseStaticFiles();
            app.UseAuthentication();
            app.UseAuthorization();
            // A valid token of a user who was deleted or blocked since counts as no token.
            app.Use(async (context, next) =>
            {
                if (context.GetEndpoint()?.Metadata.GetMetadata<IAuthorizeData>() != null
                    && await UserRecord.BindAsync(context) == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });

            var api = app.MapGroup("/api");
            AuthEndpoints.Map(api);
            var secured = api.MapGroup("").RequireAuthorization();
            UserEndpoints.Map(secured);
            CatalogEndpoints.Map(secured);
            OfferEndpoints.Map(secured);
            PaymentEndpoints.Map(secured);
            BankEndpoints.Map(secured);
            VelverenEndpoints.Map(secured);
            api.MapFallback(() => Access.NotFound("η διαδρομή"));

            app.MapFallbackToFile("index.html");
            app.Run();
        }
    }
}
