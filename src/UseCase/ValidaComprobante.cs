/*
 * Each audit step is a database function call run through Ejecutar. When a checklist is given,
 * Ejecutar appends an aud_cerrar_checklist call so the checklist closes in the same transaction,
 * and it throws on the first database error. Validar first lists comprobantes without a checklist
 * and posts each one to the validarcomprobante endpoint under the SunatUrl setting. It then stores
 * every returned estadoCp, together with the checklist close, in a second transaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using domain.client.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace usecase.auditoriat.v1
{
    public class ValidaComprobante
    {
        public static void ValidarPLE(string empresa, string libro, string anio, string desde, string hasta, string checklist)
        {
            Ejecutar(checklist, new ClientRequest.Petition(("script", "aud_validar_ple"), ("empresa", empresa), ("libro", libro), ("anio", anio), ("desde", desde), ("hasta", hasta)));
        }

        public static void GenerarConceptosComprobantes(string empresa, string libro, string anio, string mesini, string mesfin, string checklist)
        {
            Ejecutar(checklist, new ClientRequest.Petition(("script", "aud_generar_conceptos"), ("empresa", empresa), ("libro", libro), ("anio", anio), ("mesini", mesini), ("mesfin", mesfin)));
        }

        public static void ValidarPeriodoPorId(string empresa, string documento, string libro, string detalle)
        {
            // No checklist is passed here, so nothing is closed.
            Validar(empresa, null, new ClientRequest.Petition(("script", "aud_listar_comprobantes"), ("empresa", empresa), ("libro", libro), ("documento", documento), ("detalle", detalle)));
        }

        public static void ValidarPeriodo(string empresa, string libro, string anio, string mesini, string mesfin, string checklist)
        {
            Validar(empresa, checklist, new ClientRequest.Petition(("script", "aud_listar_comprobantes"), ("empresa", empresa), ("libro", libro), ("anio", anio), ("mesini", mesini), ("mesfin", mesfin)));
        }

        static void Validar(string empresa, string checklist, ClientRequest.Petition listado)
        {
            var actualizaciones = new List<ClientRequest.Petition>();
            // The listing's first response holds the comprobantes. Ejecutar has already thrown if
            // the listing failed.
            using (var web = new WebClient())
                foreach (var comprobante in Ejecutar(null, listado)[0].rows)
                {
                    web.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // fecha_emision must come back as a DateTime for this cast. A failed HTTP call
                    // throws out of the loop, so no state from this run is saved.
                    var respuesta = web.UploadString(ConfigurationManager.AppSettings["SunatUrl"] + "/v1/contribuyente/contribuyentes/" + empresa + "/validarcomprobante",
                        JsonConvert.SerializeObject(new { numRuc = comprobante["ruc"], codComp = comprobante["tipo"], numeroSerie = comprobante["serie"], numero = comprobante["numero"],
                            fechaEmision = ((DateTime)comprobante["fecha_emision"]).ToString("dd/MM/yyyy"), monto = comprobante["monto"] }));
                    // estadoCp is read from the data object of the reply, so a reply of
                    // {"data":{"estadoCp":"1"}} stores 1.
                    actualizaciones.Add(new ClientRequest.Petition(("script", "aud_actualizar_estado_sunat"), ("id", comprobante["id"]), ("estado", (string)JObject.Parse(respuesta)["data"]["estadoCp"])));
                }
            // If no comprobantes were listed, only the checklist close runs, if there is one.
            Ejecutar(checklist, actualizaciones.ToArray());
        }

        static List<ClientResponse> Ejecutar(string checklist, params ClientRequest.Petition[] petitions)
        {
            var client = new ClientRequest { petitions = petitions.ToList() };
            if (checklist != null)
                client.petitions.Add(new ClientRequest.Petition(("script", "aud_cerrar_checklist"), ("checklist", checklist)));
            var responses = client.Execute();
            if (client.errores.Count != 0)
                throw new Exception(client.errores[0].message);
            return responses;
        }
    }
}
