// Stand-in for System.Web.Http.Cors (not served here): Access-Control-Allow-* headers on answers to requests with Origin.
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.Cors
{
    public class EnableCorsAttribute : Attribute
    {
        public string origins, headers, methods;

        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            this.origins = origins;
            this.headers = headers;
            this.methods = methods;
        }
    }

    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration config, EnableCorsAttribute cors)
        {
            config.MessageHandlers.Add(new CorsHandler { cors = cors });
        }
    }

    class CorsHandler : DelegatingHandler
    {
        public EnableCorsAttribute cors;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!request.Headers.Contains("Origin"))
                return await base.SendAsync(request, cancellationToken);
            // In this stub, any request with Origin gets these headers and any OPTIONS request
            // gets 200 unchecked. The real CORS support adds them only for an allowed origin,
            // after validating preflights.
            var response = request.Method == HttpMethod.Options ? request.CreateResponse(HttpStatusCode.OK) : await base.SendAsync(request, cancellationToken);
            response.Headers.Add("Access-Control-Allow-Origin", cors.origins);
            response.Headers.Add("Access-Control-Allow-Headers", cors.headers);
            response.Headers.Add("Access-Control-Allow-Methods", cors.methods);
            return response;
        }
    }
}
