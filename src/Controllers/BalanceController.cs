/*
 * Integracion reads a JSON body with data and codRef, sends it with a timestamp as column values
 * for the balance.integracion table on the SRVSQL_MISC connection, and returns a value from the
 * result. ProcesarInformacionPorId hands an id to a use case. Both actions turn any exception into
 * an ErrorResult carrying the message and the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Http;
using domain.client.Helper;
using System.IO;
using global.helper.Api;

namespace services.mvc.api.Controllers
{
    public class BalanceController : ApiController
    {
        [Route("v1/Balance/Integracion")]
        [Route("api/Balance/Integracion")]
        [HttpPost, HttpGet]
        public IHttpActionResult Integracion()
        {
            try
            {
                var httpContent = Request.Content;
                // Blocks on the async read to get the body as one string.
                string jsonContent = httpContent.ReadAsStringAsync().Result;
                // DataContractJsonSerializer creates the object without running its field
                // initializers. A body lacking data or codRef therefore yields null there rather
                // than the empty-string defaults.
                var serializer = new DataContractJsonSerializer(typeof(services.mvc.api.Model.Balance.Integracion1));
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonContent));
                var jsonData = (services.mvc.api.Model.Balance.Integracion1)serializer.ReadObject(stream);
                ClientRequest client = new ClientRequest
                {
                    connectTo = "SRVSQL_MISC",
                    petitions = new List<ClientRequest.Petition> {
                        new ClientRequest.Petition
                        {
                            type = 1,
                            table = "balance.integracion",
                            items = new List<ClientRequest.Petition.ItemPetition> {
                                new ClientRequest.Petition.ItemPetition(){ name = "ID", value = "", action = new ClientRequest.Petition.ItemAction(){ name = "GetNextId" } },
                                new ClientRequest.Petition.ItemPetition(){ name = "FEC_CREAC", value = DateTime.Now },
                                new ClientRequest.Petition.ItemPetition(){ name = "CONTENIDO", value = jsonData.data},
                                new ClientRequest.Petition.ItemPetition(){ name = "IND_ESTADO", value = "&"},
                                new ClientRequest.Petition.ItemPetition(){ name = "ID_REF", value = jsonData.codRef},
                            }
                        }
                    }
                };
                var res = client.Execute();
                var errores = new List<ErrorResult.Error>();
                // ClientRequest reports failures in client.errores rather than by throwing. Each
                // error is copied field by field, and the list replaces the success payload.
                if (client.errores.Count != 0)
                {
                    foreach (var _e in client.errores)
                    {
                        errores.Add(new ErrorResult.Error()
                        {
                            token = _e.token,
                            number = _e.number,
                            type = _e.type,
                            origin = _e.origin,
                            message = _e.message
                        });
                    }
                    return new ErrorResult(errores, Request);
                }

                // On success, the value of the first item of the first response is wrapped in
                // Resultado and returned as JSON.
                return Json(new services.mvc.api.Model.Resultado<object>(res[0].items[0].value));
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed body or a response with no items, ends up
                // here.
                return new ErrorResult(new ErrorResult.Error()
                {
                    message = ex.Message,
                    origin = ex.StackTrace
                }, Request);
            }
        }

        [Route("v1/Balance/ProcesarInformacionPorId/{id}")]
        [Route("api/Balance/ProcesarInformacionPorId/{id}")]
        [HttpPost, HttpGet]
        public IHttpActionResult ProcesarInformacionPorId(string id)
        {
            try
            {

                // The id is passed on unchecked; the 200 reply comes only after the use case
                // returns.
                usecase.balance.v1.ProcesarInformacion.ProcesarInformacionPorId(id);
                return Ok();
            }
            catch (Exception ex)
            {
                return new ErrorResult(new ErrorResult.Error()
                {
                    message = ex.Message,
                    origin = ex.StackTrace
                }, Request);
            }
        }
    }
}
