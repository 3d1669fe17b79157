/*
 * Integration tests that host the Web API in memory through HttpServer and check results directly
 * in the SRVSQL database. Each test instance uses a fresh random empresa, so rows never clash
 * between runs. The tests cover balance integration with CORS headers, document loading with its
 * PDF report, and comprobante validations whose checklist they poll.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using Npgsql;
using Xunit;

public class ServicioTests
{
    static readonly HttpClient cliente = Cliente();
    readonly string empresa = Guid.NewGuid().ToString("N"), balance = "v1/Balance/ProcesarInformacionPorId/";

    static HttpClient Cliente()
    {
        var config = new HttpConfiguration();
        services.mvc.api.WebApiConfig.Register(config);
        return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
    }

    static string Valor(string sql, object p)
    {
        using (var conexion = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["SRVSQL"].ConnectionString))
        {
            conexion.Open();
            // sql must end with the compared column, because = @p is appended. A non-text result
            // or a missing row gives null.
            var comando = new NpgsqlCommand(sql + " = @p", conexion);
            comando.Parameters.AddWithValue("p", p);
            return comando.ExecuteScalar() as string;
        }
    }

    static int Llamar(string ruta) => (int)cliente.GetAsync(ruta).Result.StatusCode;

    /// <summary>
    /// Reads the id from a body like {"data":42}: Substring(8) drops {"data": and TrimEnd removes
    /// the closing brace.
    /// </summary>
    static int Integrar(string data) => int.Parse(cliente.PostAsync("api/Balance/Integracion", new StringContent("{\"data\":\"" + data
        + "\",\"codRef\":\"ERP-7\"}", null, "application/json")).Result.Content.ReadAsStringAsync().Result.Substring(8).TrimEnd('}'));

    [Fact]
    public void IntegraYProcesaBalance()
    {
        // The escaped text reaches the service as the JSON string [{"debe":9,"haber":9}], and the
        // two ids are expected to be consecutive.
        int id = Integrar("[{\\\"debe\\\":9,\\\"haber\\\":9}]"), descuadrado = Integrar("[{\\\"debe\\\":5}]");
        Assert.Equal(id + 1, descuadrado);
        var pedido = new HttpRequestMessage(HttpMethod.Get, balance + id);
        pedido.Headers.Add("Origin", "http://otro");
        Assert.Contains("*", cliente.SendAsync(pedido).Result.Headers.GetValues("Access-Control-Allow-Origin"));
        Assert.Equal(200, Llamar(balance + id));
        // count(*) || max(ind_estado) turns one detail row in state P into 1P.
        Assert.Equal("1P", Valor("select count(*) || max(ind_estado) from balance.detalle, balance.integracion where id = id_integracion and id", id));
        Llamar(balance + descuadrado);
        Assert.Equal("E", Valor("select ind_estado from balance.integracion where id", descuadrado));
        Assert.Equal(500, Llamar(balance + 0));
        Assert.Equal(500, Llamar(balance + Integrar("no es json")));
    }

    void Cargar(string segunda)
    {
        var carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "archivos", empresa, "140100");
        Directory.CreateDirectory(carpeta);
        // The first line passes every check in ProcesarDocumento, and the folder layout
        // empresa/tipo/proceso.txt mirrors the path it reads.
        File.WriteAllLines(Path.Combine(carpeta, "P1.txt"), new[] { "20240100|CUO-1|M001|15/01/2024|01|F001|123|20100066603|118.00", segunda });
        Assert.Equal(200, Llamar($"v1/AuditoriaT/ProcesarDocumento/{empresa}/140100/P1"));
    }

    [Fact]
    public void ProcesaDocumentoEInforme()
    {
        Cargar("20240100|CUO-2|M002|32/01/2024|01|F001|124|20100066603|1.00");
        Assert.Equal("E", Valor("select estado from proceso_docs where linea = 2 and empresa", empresa));
        Assert.Equal("CUO-1", Valor("select string_agg(documento, ',') from comprobante where empresa", empresa));
        var ruta = $"api/AuditoriaT/InformeDocumento/{empresa}/140100/P1";
        // Appending 0 names process P10, which was never loaded.
        Assert.Equal(404, Llamar(ruta + 0));
        var informe = cliente.GetAsync(ruta).Result.Content;
        Assert.Equal("formato_proceso_1.pdf", informe.Headers.ContentDisposition.FileName);
        Assert.StartsWith("%PDF", informe.ReadAsStringAsync().Result);
        var pedido = new HttpRequestMessage(HttpMethod.Get, ruta);
        pedido.Headers.Add("Accept-Encoding", "gzip");
        var comprimido = cliente.SendAsync(pedido).Result.Content;
        // The first decompressed byte is the % of the %PDF header.
        Assert.Equal('%', new GZipStream(comprimido.ReadAsStreamAsync().Result, CompressionMode.Decompress).ReadByte());
        // P2.txt is never written, so reading it fails and the call answers 500.
        Assert.Equal(500, Llamar($"v1/AuditoriaT/ProcesarDocumento/{empresa}/140100/P2"));
    }

    /// <summary>
    /// Matches on empresa || documento, so the row is picked by the two values joined together.
    /// </summary>
    string Campo(string campo, string documento) => Valor($"select {campo}::text from comprobante where empresa || documento", empresa + documento);

    void Esperar(string ruta)
    {
        var checklist = Guid.NewGuid().ToString();
        Assert.Equal(200, Llamar($"v1/AuditoriaT/{ruta}/{empresa}/140100/2024/01/01/{checklist}"));
        // Polls at most 300 times, every 100 ms, for about 30 seconds in all, until the checklist
        // has a state.
        for (int i = 0; i < 300 && Valor("select estado from checklist where id", checklist) == null; i++)
            Thread.Sleep(100);
    }

    [Fact]
    public void ValidaComprobantes()
    {
        // This line passes parsing but has a 10-digit RUC and an emission date after January 2024,
        // which the PLE check reports.
        Cargar("20240100|CUO-2|M002|01/02/2024|01|F001|9|2010006660|236.00");
        Llamar($"v1/AuditoriaT/ValidarComprobanteSunatPorId/{empresa}/CUO-1/140100/M001");
        Assert.Equal("1", Campo("estado_sunat", "CUO-1"));
        Esperar("ValidarComprobanteSunatPeriodo");
        // 0 is what the SUNAT stub answers when no registry line matches.
        Assert.Equal("0", Campo("estado_sunat", "CUO-2"));
        Esperar("ValidacionPLE");
        Assert.Equal("OK", Campo("observacion_ple", "CUO-1"));
        Assert.Equal("RUC no tiene 11 digitos; Fecha de emision posterior al periodo", Campo("observacion_ple", "CUO-2"));
        Esperar("GenerarConceptosComprobante");
        Assert.Equal("100.00 18.00", Campo("base || ' ' || igv", "CUO-1"));
        Assert.Equal(200, Llamar($"v1/AuditoriaT/GenerarConceptosComprobante/{empresa}/140100/2024/01/01"));
    }
}
