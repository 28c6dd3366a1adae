/*
 * Boots the Blazor WebAssembly client. Main builds the host, mounts App and HeadOutlet, registers
 * services through ConfigureServices with the API root derived from the host base address, and
 * runs the host. Every registration is scoped. In Blazor WebAssembly a scope lasts as long as the
 * app, so each service acts as one shared instance for the session.
 */
using Append.Blazor.Printing;
using Billing.Client.Auth;
using Billing.Client.HttpRepository;
using Billing.Client.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Radzen;
using Toolbelt.Blazor;

namespace Billing.Client
{
    /// <summary>
    /// Starts the WebAssembly host; the service wiring lives in ConfigureServices so tests can reuse it.
    /// </summary>
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            // App renders into the element matched by the #app selector, and HeadOutlet renders
            // after the existing head content.
            builder.RootComponents.Add<App>("#app");
            builder.RootComponents.Add<HeadOutlet>("head::after");

            // The base address ends in "/", so appending "api/" keeps a trailing slash. Relative
            // request paths then resolve beneath api/ instead of replacing its last segment.
            ConfigureServices(builder.Services, builder.HostEnvironment.BaseAddress + "api/");

            // Build must follow every registration, because the container is fixed once built.
            await builder.Build().RunAsync();
        }

        /// <summary>
        /// Registers every service the pages inject; baseAddress is the API root and must end in "/".
        /// </summary>
        public static void ConfigureServices(IServiceCollection services, string baseAddress)
        {
            // Registers the local storage service that other services can inject.
            services.AddBlazoredLocalStorage();

            // The HttpClient below resolves the same scoped interceptor, so handlers attached to
            // it see every request sent through that client.
            services.AddScoped<HttpClientInterceptor>();
            services.AddScoped(sp => new HttpClient(new HttpClientInterceptorHandler(sp.GetRequiredService<HttpClientInterceptor>()))
            {
                BaseAddress = new Uri(baseAddress)
            });

            services.AddAuthorizationCore();
            services.AddScoped<AuthStateProvider>();
            // Maps the framework's AuthenticationStateProvider to the registered AuthStateProvider
            // instance. Code that asks for either type then shares one authentication state; a
            // second separate registration would create two.
            services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<AuthStateProvider>());
            services.AddScoped<IAuthenticationService, AuthenticationService>();
            services.AddScoped<RefreshTokenService>();
            services.AddScoped<HttpInterceptorService>();

            services.AddScoped<IBankHttpRepository, BankHttpRepository>();
            services.AddScoped<IMisthotiriaHttpRepository, MisthotiriaHttpRepository>();
            services.AddScoped<IOfferHttpRepository, OfferHttpRepository>();
            services.AddScoped<IPaymentHttpRepository, PaymentHttpRepository>();
            services.AddScoped<IPricelistHttpRepository, PricelistHttpRepository>();
            services.AddScoped<IProductServiceHttpRepository, ProductServiceHttpRepository>();
            services.AddScoped<IUserHttpRepository, UserHttpRepository>();
            services.AddScoped<IVelverenHttpRepository, VelverenHttpRepository>();

            services.AddScoped<IVelverenUniverseStore, VelverenUniverseStore>();
            services.AddScoped<IPrintingService, PrintingService>();
            // Registers the services that Radzen components inject.
            services.AddRadzenComponents();
        }
    }
}
