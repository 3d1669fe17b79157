/*
 * After each action, gzips the response body when the request lists gzip in Accept-Encoding. It
 * copies every content header except Content-Length and marks the new content as gzip-encoded.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Filters;

namespace global.helper.Api
{
    public class CompressApiAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            var contenido = context.Response?.Content;
            if (contenido == null || !context.Request.Headers.AcceptEncoding.Any(e => e.Value == "gzip"))
                return;
            var comprimido = new MemoryStream();
            // The GZipStream is disposed before ToArray, so its final block and trailer are
            // already in the buffer.
            using (var gzip = new GZipStream(comprimido, CompressionMode.Compress))
                contenido.ReadAsStreamAsync().Result.CopyTo(gzip);
            var nuevo = new ByteArrayContent(comprimido.ToArray());
            foreach (var cabecera in contenido.Headers.Where(h => h.Key != "Content-Length"))
                nuevo.Headers.TryAddWithoutValidation(cabecera.Key, cabecera.Value);
            nuevo.Headers.ContentEncoding.Add("gzip");
            context.Response.Content = nuevo;
        }
    }
}
