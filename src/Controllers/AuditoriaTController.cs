/*
 * Exposes endpoints, each reachable under both a v1/ and an api/ prefix and by GET or POST, that
 * pass route values straight to use-case methods. Three actions start their use-case call on a
 * background task and answer 200 at once. ProcesarDocumento and ValidarComprobanteSunatPorId run
 * their call before answering. InformeDocumento streams a PDF built by ObtenerInforme from four
 * data queries sent in one request.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using global.helper.Api;
using System.Web.Http.Cors;
using domain.client.Helper;
using domain.files;

namespace services.mvc.api.Controllers
{
    /// <summary>
    /// The class-level CORS attribute allows any origin, header and method, the same policy
    /// WebApiConfig sets globally.
    /// </summary>
    [CompressApi]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class AuditoriaTController : ApiController
    {
        /// <summary>
        /// checklist is optional, so when the last segment is omitted it arrives as null. The 200
        /// reply only means the job was started; the validation result and any exception it throws
        /// never reach this response.
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("v1/AuditoriaT/ValidacionPLE/{empresa}/{libro}/{anio}/{desde}/{hasta}/{checklist?}")]
        [Route("api/AuditoriaT/ValidacionPLE/{empresa}/{libro}/{anio}/{desde}/{hasta}/{checklist?}")]
        public IHttpActionResult ValidacionPLE(string empresa, string libro, string anio, string desde, string hasta, string checklist = null)
        {
            // Constructing a Task and then calling Start schedules the lambda without awaiting it.
            // The closure captures the route strings, which it can still use after the request has
            // completed.
            Task task = new Task(() =>
            {
                usecase.auditoriat.v1.ValidaComprobante.ValidarPLE(empresa, libro, anio, desde, hasta, checklist);
            });
            task.Start();
            return Ok();
        }

        /// <summary>
        /// Runs synchronously: the 200 reply is sent only after the use case returns, and an
        /// exception there leaves the action instead.
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("v1/AuditoriaT/ProcesarDocumento/{empresa}/{tipo}/{proceso}")]
        [Route("api/AuditoriaT/ProcesarDocumento/{empresa}/{tipo}/{proceso}")]
        public IHttpActionResult ProcesarDocumento(string empresa, string tipo, string proceso)
        {
            usecase.archivos.v1.DocumentAccount.ProcesarDocumento(empresa, tipo, proceso);
            return Ok();
        }

        /// <summary>
        /// The report is returned as raw bytes rather than as a negotiated object, so the content
        /// headers are set by hand.
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("v1/AuditoriaT/InformeDocumento/{empresa}/{tipo}/{proceso}")]
        [Route("api/AuditoriaT/InformeDocumento/{empresa}/{tipo}/{proceso}")]
        public HttpResponseMessage InformeDocumento(string empresa, string tipo, string proceso)
        {
            HttpResponseMessage result = Request.CreateResponse(HttpStatusCode.OK);
            // ObtenerInforme throws a 404 HttpResponseException when the process has no header
            // row, which ends the action before any content is built.
            FormatResult formato = ObtenerInforme(empresa, tipo, proceso);
            result.Content = new ByteArrayContent(formato.content);
            ContentDispositionHeaderValue contentDisposition = null;
            // TryParse leaves the disposition unset instead of throwing when the file name is not
            // a valid header value, for example one containing characters not allowed unquoted.
            // The PDF is still sent, just without a suggested name.
            if (ContentDispositionHeaderValue.TryParse(
                  "inline; filename=" + formato.nombre_archivo, out contentDisposition))
            {
                result.Content.Headers.ContentDisposition = contentDisposition;
            }
            // Always PDF, since ObtenerInforme produces its bytes only through CreateFormatPDF.
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
            return result;
        }

        /// <summary>
        /// Synchronous like ProcesarDocumento; the reply waits for the use case to finish.
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("v1/AuditoriaT/ValidarComprobanteSunatPorId/{empresa}/{documento}/{libro}/{detalle}")]
        [Route("api/AuditoriaT/ValidarComprobanteSunatPorId/{empresa}/{documento}/{libro}/{detalle}")]
        public IHttpActionResult ValidarComprobanteSunatPorId(string empresa, string documento, string libro, string detalle)
        {
            usecase.auditoriat.v1.ValidaComprobante.ValidarPeriodoPorId(empresa, documento, libro, detalle);
            return Ok();
        }

        /// <summary>
        /// Same fire-and-start pattern as ValidacionPLE, but with month bounds mesini and mesfin
        /// instead of desde and hasta.
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("v1/AuditoriaT/ValidarComprobanteSunatPeriodo/{empresa}/{libro}/{anio}/{mesini}/{mesfin}/{checklist?}")]
        [Route("api/AuditoriaT/ValidarComprobanteSunatPeriodo/{empresa}/{libro}/{anio}/{mesini}/{mesfin}/{checklist?}")]
        public IHttpActionResult ValidarComprobanteSunatPeriodo(string empresa, string libro, string anio, string mesini, string mesfin, string checklist = null)
        {
            Task task = new Task(() =>
            {
                usecase.auditoriat.v1.ValidaComprobante.ValidarPeriodo(empresa, libro, anio, mesini, mesfin, checklist);
            });
            task.Start();
            return Ok();
        }

        /// <summary>
        /// Also started in the background, so the 200 reply does not mean any concepts were
        /// generated.
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("v1/AuditoriaT/GenerarConceptosComprobante/{empresa}/{libro}/{anio}/{mesini}/{mesfin}/{checklist?}")]
        [Route("api/AuditoriaT/GenerarConceptosComprobante/{empresa}/{libro}/{anio}/{mesini}/{mesfin}/{checklist?}")]
        public IHttpActionResult GenerarConceptosComprobante(string empresa, string libro, string anio, string mesini, string mesfin, string checklist = null)
        {
            Task task = new Task(() =>
            {
                usecase.auditoriat.v1.ValidaComprobante.GenerarConceptosComprobantes(empresa, libro, anio, mesini, mesfin, checklist);
            });
            task.Start();
            return Ok();
        }

        public FormatResult ObtenerInforme(string empresa, string tipo, string proceso)
        {
            // Collects the query results under the keys passed to the PDF formatter.
            Dictionary<string, object> dataArchivo = new Dictionary<string, object>();
            var client = new ClientRequest
            {
                petitions = new List<ClientRequest.Petition> {
                    new ClientRequest.Petition()
                    {
                       // Three petitions run the same details script and differ only in modo:
                       // LISTADO, PROCESO and ERRORES. The fourth petition runs the header script.
                       // Results are read back by position, so this order must match the
                       // responses[0..3] indexes below.
                       items = new List<ClientRequest.Petition.ItemPetition> {
                        new ClientRequest.Petition.ItemPetition(){ name = "script", value = "gbl_obtener_json_detalles_proceso_docs" },
                        new ClientRequest.Petition.ItemPetition(){ name = "empresa", value = empresa },
                        new ClientRequest.Petition.ItemPetition(){ name = "tipo", value = tipo },
                        new ClientRequest.Petition.ItemPetition(){ name = "proceso", value = proceso },
                        new ClientRequest.Petition.ItemPetition(){ name = "modo", value = "LISTADO" },
                       }
                    },
                    new ClientRequest.Petition()
                    {
                       items = new List<ClientRequest.Petition.ItemPetition> {
                        new ClientRequest.Petition.ItemPetition(){ name = "script", value = "gbl_obtener_json_detalles_proceso_docs" },
                        new ClientRequest.Petition.ItemPetition(){ name = "empresa", value = empresa },
                        new ClientRequest.Petition.ItemPetition(){ name = "tipo", value = tipo },
                        new ClientRequest.Petition.ItemPetition(){ name = "proceso", value = proceso },
                        new ClientRequest.Petition.ItemPetition(){ name = "modo", value = "PROCESO" },
                       }
                    },
                    new ClientRequest.Petition()
                    {
                       items = new List<ClientRequest.Petition.ItemPetition> {
                        new ClientRequest.Petition.ItemPetition(){ name = "script", value = "gbl_obtener_json_detalles_proceso_docs" },
                        new ClientRequest.Petition.ItemPetition(){ name = "empresa", value = empresa },
                        new ClientRequest.Petition.ItemPetition(){ name = "tipo", value = tipo },
                        new ClientRequest.Petition.ItemPetition(){ name = "proceso", value = proceso },
                        new ClientRequest.Petition.ItemPetition(){ name = "modo", value = "ERRORES" },
                       }
                    },
                    new ClientRequest.Petition()
                    {
                       items = new List<ClientRequest.Petition.ItemPetition> {
                        new ClientRequest.Petition.ItemPetition(){ name = "script", value = "gbl_obtener_json_cabecera_proceso_docs" },
                        new ClientRequest.Petition.ItemPetition(){ name = "empresa", value = empresa },
                        new ClientRequest.Petition.ItemPetition(){ name = "tipo", value = tipo },
                        new ClientRequest.Petition.ItemPetition(){ name = "proceso", value = proceso },
                       }
                    },
                }
            };
            List<ClientResponse> responses = client.Execute();
            // No header row means no such process. Without this check, rows[0] below would have
            // nothing to read.
            if (responses[3].rows.Count == 0) throw new HttpResponseException(HttpStatusCode.NotFound);
            // Only the first header row is used; the three detail sets are passed whole.
            dataArchivo.Add("cabecera", responses[3].rows[0]);
            dataArchivo.Add("Listado", responses[0].rows);
            dataArchivo.Add("Proceso", responses[1].rows);
            dataArchivo.Add("Errores", responses[2].rows);
            // Renders the data with the named format and variant on A4 paper and returns the bytes
            // and the file name that InformeDocumento sends.
            return ServiceFormats.CreateFormatPDF("formato_resumen_carga_archivos", "formato_proceso_1", dataArchivo, "A4");
        }
    }
}
