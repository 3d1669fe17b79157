// Stand-in for SUNAT's comprobante validation service: estadoCp from the registry file, "0" when no line matches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

class SunatStub
{
    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        while (true)
        {
            var context = listener.GetContext();
            var consulta = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(new StreamReader(context.Request.InputStream).ReadToEnd());
            var clave = string.Join("|", new[] { "numRuc", "codComp", "numeroSerie", "numero", "fechaEmision", "monto" }
                .Select(campo => Convert.ToString(consulta[campo], CultureInfo.InvariantCulture)));
            var linea = File.ReadAllLines(args[1]).FirstOrDefault(l => l.StartsWith(clave + "|")) ?? "0";
            using (var salida = new StreamWriter(context.Response.OutputStream))
                salida.Write("{\"success\":true,\"data\":{\"estadoCp\":\"" + linea.Split('|').Last() + "\"}}");
            context.Response.Close();
        }
    }
}
