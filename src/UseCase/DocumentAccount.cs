/*
 * Loads a pipe-separated file named proceso.txt, found under the base directory, the RutaArchivos
 * setting, empresa and tipo, and checks each line. Every line is logged in proceso_docs with state
 * P or E and its failure message, and each valid line also becomes a comprobante row. All inserts
 * share one ClientRequest transaction, and the first database error is rethrown.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using domain.client.Helper;

namespace usecase.archivos.v1
{
    public class DocumentAccount
    {
        public static void ProcesarDocumento(string empresa, string tipo, string proceso)
        {
            var lineas = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["RutaArchivos"], empresa, tipo, proceso + ".txt"));
            var client = new ClientRequest();
            for (int n = 0; n < lineas.Length; n++)
            {
                var campos = lineas[n].Split('|');
                // These defaults are needed because the chained conditions may skip the TryParse
                // calls that would assign them.
                DateTime periodo = default, fecha = default;
                decimal monto = 0;
                // The first failed check wins. 20240100 reads as January 2024, because the format
                // requires a literal 00 as the day.
                string mensaje = campos.Length != 9 ? "Cantidad de campos distinta de 9"
                    : !DateTime.TryParseExact(campos[0], "yyyyMM'00'", CultureInfo.InvariantCulture, DateTimeStyles.None, out periodo) ? "Periodo no valido"
                    : !DateTime.TryParseExact(campos[3], "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha) ? "Fecha de emision no valida"
                    : !decimal.TryParse(campos[8], NumberStyles.Number, CultureInfo.InvariantCulture, out monto) ? "Monto no valido"
                    : null;
                // linea is 1-based.
                client.petitions.Add(new ClientRequest.Petition(("empresa", empresa), ("tipo", tipo), ("proceso", proceso), ("linea", n + 1),
                    ("contenido", lineas[n]), ("estado", mensaje == null ? "P" : "E"), ("mensaje", mensaje)) { type = 1, table = "proceso_docs" });
                if (mensaje == null)
                    client.petitions.Add(new ClientRequest.Petition(("empresa", empresa), ("libro", tipo), ("anio", periodo.Year), ("mes", periodo.Month),
                        ("documento", campos[1]), ("detalle", campos[2]), ("fecha_emision", fecha), ("tipo", campos[4]), ("serie", campos[5]),
                        ("numero", campos[6]), ("ruc", campos[7]), ("monto", monto)) { type = 1, table = "comprobante" });
            }
            client.Execute();
            if (client.errores.Count != 0)
                throw new Exception(client.errores[0].message);
        }
    }
}
