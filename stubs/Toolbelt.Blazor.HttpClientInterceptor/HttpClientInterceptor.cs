// Stand-in for the Toolbelt.Blazor.HttpClientInterceptor package, which no registry here serves:
// only the members the client calls, raised around each request of the app's HttpClient.
namespace Toolbelt.Blazor
{
    /// <summary>
    /// Handler of BeforeSendAsync; each one is awaited before the request is sent.
    /// </summary>
    public delegate Task HttpClientInterceptorEventHandler(object sender, HttpClientInterceptorEventArgs e);

    /// <summary>
    /// The request being sent and, after it, the response (null when no response arrived).
    /// </summary>
    public class HttpClientInterceptorEventArgs : EventArgs
    {
        public HttpClientInterceptorEventArgs(HttpRequestMessage request, HttpResponseMessage response)
        {
            Request = request;
            Response = response;
        }

        public HttpRequestMessage Request { get; }

        public HttpResponseMessage Response { get; }
    }

    /// <summary>
    /// Events raised by HttpClientInterceptorHandler before and after each request.
    /// </summary>
    public class HttpClientInterceptor
    {
        public event HttpClientInterceptorEventHandler BeforeSendAsync;

        public event EventHandler<HttpClientInterceptorEventArgs> AfterSend;

        internal async Task OnBeforeSendAsync(HttpRequestMessage request)
        {
            var handlers = BeforeSendAsync;
            if (handlers == null)
            {
                return;
            }
            foreach (HttpClientInterceptorEventHandler handler in handlers.GetInvocationList())
            {
                await handler(this, new HttpClientInterceptorEventArgs(request, null));
            }
        }

        internal void OnAfterSend(HttpRequestMessage request, HttpResponseMessage response)
        {
            AfterSend?.Invoke(this, new HttpClientInterceptorEventArgs(request, response));
        }
    }

    /// <summary>
    /// Message handler of the app's HttpClient that raises the interceptor's events.
    /// </summary>
    public class HttpClientInterceptorHandler : DelegatingHandler
    {
        private readonly HttpClientInterceptor interceptor;

        public HttpClientInterceptorHandler(HttpClientInterceptor interceptor)
            : base(new HttpClientHandler())
        {
            this.interceptor = interceptor;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            await interceptor.OnBeforeSendAsync(request);
            HttpResponseMessage response = null;
            try
            {
                response = await base.SendAsync(request, cancellationToken);
                return response;
            }
            finally
            {
                interceptor.OnAfterSend(request, response);
            }
        }
    }
}
