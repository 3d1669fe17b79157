/*
 * Renders a PDF of plain text lines, starting with the formato title and then each datos entry. A
 * dictionary value prints one key: value line per field. A list value prints the uppercased key,
 * then one line per row with its values joined by |. Lines step 14 points down from y 40, and a
 * new page starts once y passes the page height minus 40.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace domain.files
{
    public class FormatResult
    {
        public byte[] content;
        public string nombre_archivo;
    }

    public class ServiceFormats
    {
        public static FormatResult CreateFormatPDF(string formato, string nombre, Dictionary<string, object> datos, string tamanio)
        {
            var documento = new PdfDocument();
            var fuente = new XFont("DejaVu Sans", 9);
            PdfPage pagina = null;
            XGraphics grafico = null;
            double y = 0;
            Action<string> linea = texto =>
            {
                // On A4, which is 842 points tall, lines sit at y 40 to 796, so a page holds 55
                // lines before y 810 starts a new one.
                if (grafico == null || y > pagina.Height - 40)
                {
                    grafico?.Dispose();
                    pagina = documento.AddPage();
                    // tamanio must name a PageSize member, or Enum.Parse throws.
                    pagina.Size = (PageSize)Enum.Parse(typeof(PageSize), tamanio);
                    grafico = XGraphics.FromPdfPage(pagina);
                    y = 40;
                }
                grafico.DrawString(texto, fuente, XBrushes.Black, 40, y);
                y += 14;
            };
            linea(formato);
            foreach (var dato in datos)
            {
                if (dato.Value is Dictionary<string, object> campos)
                    foreach (var campo in campos)
                        linea(campo.Key + ": " + campo.Value);
                else
                {
                    linea(dato.Key.ToUpper());
                    // Any value that is neither a dictionary nor a list of rows fails this cast.
                    foreach (var fila in (List<Dictionary<string, object>>)dato.Value)
                        linea(string.Join(" | ", fila.Values));
                }
            }
            grafico.Dispose();
            var salida = new MemoryStream();
            documento.Save(salida);
            return new FormatResult { content = salida.ToArray(), nombre_archivo = nombre + ".pdf" };
        }
    }
}
