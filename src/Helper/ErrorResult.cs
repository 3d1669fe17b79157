/*
 * Web API result that always answers 500 Internal Server Error, with the error list as the body,
 * formatted through the request's content negotiation.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace global.helper.Api
{
    public class ErrorResult : IHttpActionResult
    {
        public class Error
        {
            public string token;
            public int number;
            public string type;
            public string origin;
            public string message;
        }

        List<Error> errores;
        HttpRequestMessage request;

        /// <summary>
        /// A single error is sent as a one-item list, so clients always receive an array.
        /// </summary>
        public ErrorResult(Error error, HttpRequestMessage request) : this(new List<Error> { error }, request) { }

        public ErrorResult(List<Error> errores, HttpRequestMessage request)
        {
            this.errores = errores;
            this.request = request;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(request.CreateResponse(HttpStatusCode.InternalServerError, errores));
        }
    }
}
