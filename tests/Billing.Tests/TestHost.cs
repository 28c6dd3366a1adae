using System.Text.Json;
using Billing.Client.HttpRepository;
using Billing.Shared.DataTranferObjects;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;

// The pages wait on a real server; classes run one after another so a loaded machine keeps up.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Billing.Tests
{
    /// <summary>
    /// The server stand-in on a loopback port of its own, so the client's own HttpClient reaches it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly WebApplicationFactory<Billing.Server.Program> factory;

        public ServerFixture() : this(Array.Empty<(string, string)>())
        {
        }

        /// <summary>Starts the server with the given settings over its appsettings.json.</summary>
        internal ServerFixture(params (string Key, string Value)[] settings)
        {
            factory = new SettingsFactory(settings);
            factory.UseKestrel(0);
            factory.StartServer();
            ApiAddress = factory.ClientOptions.BaseAddress + "api/";
        }

        public string ApiAddress { get; }

        public void Dispose() => factory.Dispose();

        private class SettingsFactory(IEnumerable<(string Key, string Value)> settings) : WebApplicationFactory<Billing.Server.Program>
        {
            protected override void ConfigureWebHost(IWebHostBuilder builder)
            {
                foreach (var (key, value) in settings)
                {
                    builder.UseSetting(key, value);
                }
            }
        }
    }

    /// <summary>
    /// A bUnit context wired by the program's own Program.ConfigureServices, with the browser's
    /// local storage kept in memory.
    /// </summary>
    public class ClientContext : BunitContext
    {
        static ClientContext() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

        public ClientContext(ServerFixture server)
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            // bUnit's authorization placeholders give way to the program's own registrations.
            Services.RemoveAll<IAuthorizationService>();
            Services.RemoveAll<IAuthorizationPolicyProvider>();
            Billing.Client.Program.ConfigureServices(Services, server.ApiAddress);
            Services.AddSingleton<ILocalStorageService, MemoryLocalStorage>();
        }

        public T Get<T>() => Services.GetRequiredService<T>();

        public string Uri => Get<NavigationManager>().Uri;

        /// <summary>Signs in through the client's AuthenticationService.</summary>
        public Task<AuthResponseDto> SignIn(string userName, string password) =>
            Get<IAuthenticationService>().Login(new UserForAuthenticationDto { UserName = userName, Password = password });

        /// <summary>Waits for what draws nothing on the page, such as a saved file or a notification, by looking.</summary>
        public static Task Until(Func<bool> done) =>
            Task.Run(async () => { while (!done()) await Task.Delay(50); }).WaitAsync(DefaultWaitTimeout);

        /// <summary>Renders a page inside the authentication state cascade, as App.razor does.</summary>
        public IRenderedComponent<CascadingAuthenticationState> RenderPage<TPage>(Action<ComponentParameterCollectionBuilder<TPage>> parameters = null)
            where TPage : IComponent =>
            Render<CascadingAuthenticationState>(p => p.AddChildContent<TPage>(parameters ?? (_ => { })));
    }

    /// <summary>
    /// The browser's local storage, in memory.
    /// </summary>
    public class MemoryLocalStorage : ILocalStorageService
    {
        private readonly Dictionary<string, string> items = new();

        public event EventHandler<ChangingEventArgs> Changing { add { } remove { } }
        public event EventHandler<ChangedEventArgs> Changed { add { } remove { } }

        public ValueTask ClearAsync(CancellationToken cancellationToken = default) { items.Clear(); return default; }
        public ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default) => new(items.ContainsKey(key));
        public ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default) => new(items.GetValueOrDefault(key));
        public ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default) =>
            new(items.TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json) : default);
        public ValueTask<string> KeyAsync(int index, CancellationToken cancellationToken = default) => new(items.Keys.ElementAt(index));
        public ValueTask<IEnumerable<string>> KeysAsync(CancellationToken cancellationToken = default) => new(items.Keys.ToList());
        public ValueTask<int> LengthAsync(CancellationToken cancellationToken = default) => new(items.Count);
        public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default) { items.Remove(key); return default; }
        public ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default) { foreach (var key in keys) items.Remove(key); return default; }
        public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default) { items[key] = data; return default; }
        public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default) { items[key] = JsonSerializer.Serialize(data); return default; }
    }

    /// <summary>Keeps each file the page saves through downloadFile, read while it is open.</summary>
    public sealed class SavedFiles : JSRuntimeInvocationHandler
    {
        public SavedFiles() : base(i => i.Identifier == "downloadFile", false) => SetVoidResult();

        public Dictionary<string, byte[]> Files { get; } = new();

        protected override Task<IJSVoidResult> HandleAsync(JSRuntimeInvocation invocation)
        {
            using var copy = new MemoryStream();
            ((DotNetStreamReference)invocation.Arguments[1]).Stream.CopyTo(copy);
            Files[(string)invocation.Arguments[0]] = copy.ToArray();
            return base.HandleAsync(invocation);
        }
    }
}
