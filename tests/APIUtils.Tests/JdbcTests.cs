/*
 * Runs the example API once through JDBC on the shared "smart" database and once through ODBC on a
 * new one. Each run checks a valid and an unknown token and concurrent counter generation. The
 * rows both runs leave in the migration, example, counter and log tables must match. It also
 * checks that DriverManager ends with a single registered driver.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Tenants.Interface;
using Microsoft.Extensions.DependencyInjection;

namespace APIUtils.Tests;

/// <summary>
/// MaxDb:UseJdbc: MaxDbJdbcConnectionFactory carrega Drivers/sapdbc.jar (o stand-in do driver da SAP) e
/// conecta a jdbc:sapdb://host/base, o DSN "base" do stand-in do MaxDB, que aponta para o banco "smart".
/// </summary>
public class JdbcTests
{
    /// <summary>
    /// The JDBC run works on the shared "smart" database itself, which the test first clears of
    /// migration, counter, token and log data.
    /// </summary>
    private const string Smart = "DSN=smart";

    /// <summary>
    /// Their output, concatenated, is compared between the two runs; EXEMPLO and LWL are read
    /// without ORDER BY.
    /// </summary>
    private static readonly string[] Consultas =
    [
        "SELECT APS_ID, APS_NOME, APS_VERSAO FROM APS ORDER BY APS_ID",
        "SELECT APA_ID, APA_VERSAO, APA_COMANDO, APA_STATUS FROM APA ORDER BY APA_ID",
        "SELECT * FROM EXEMPLO",
        "SELECT CNT_TIPO, CNT_NUM FROM CNT ORDER BY CNT_TIPO",
        "SELECT NWA_ID, NWA_DESCRICAO, NWA_XML FROM NWA ORDER BY NWA_ID",
        "SELECT LWL_ID, LWL_URL, LWL_METHOD, LWL_NWA_ID_ENVIO, LWL_NWA_ID_RETORNO FROM LWL"
    ];

    private static async Task<List<string>> IniciaERequisita(string banco, bool useJdbc)
    {
        Banco.Executa(banco, "INSERT INTO GRW (GRW_GUID, GRW_STATUS, GRW_DTHR) VALUES ('token-jdbc', 'A', NOW())");
        await using (var api = await ExemploApi.Inicia(banco, ajuste: s => s["MaxDb"]!["UseJdbc"] = useJdbc))
        {
            var empresa = await api.Get("/api/exemplo/empresa", "token-jdbc");
            Assert.Equal("EMPRESA EXEMPLO", empresa["resultado"]!.GetValue<string>());
            // A token missing from GRW gets 401 on the same running API.
            Assert.Equal(401, (await api.Get("/api/exemplo/empresa", "outro"))["StatusCodigo"]!.GetValue<int>());

            // Chamadas simultâneas para contadores que ainda não existem: números distintos, sem erro
            ThreadPool.SetMinThreads(8, 8);
            // For each of 20 new counter types, N0 to N19, four concurrent GenerateNext calls must
            // return 1 to 4 in some order, with no duplicate and no failure. SetMinThreads above
            // makes the pool start enough threads at once for the four tasks to overlap.
            foreach (var tipo in Enumerable.Range(0, 20).Select(i => "N" + i))
            {
                var numeros = await Task.WhenAll(Enumerable.Range(0, 4).Select(_ => Task.Run(async () =>
                {
                    // Each task has its own scope and loads the current tenant in it before
                    // resolving ICntRepository.
                    using var scope = api.App.Services.CreateScope();
                    scope.ServiceProvider.GetRequiredService<ITenantsService>().LoadTenantAtual();
                    return await scope.ServiceProvider.GetRequiredService<ICntRepository>().GenerateNext(tipo, 0);
                })));
                Assert.Equal([1, 2, 3, 4], numeros.Order());
            }
        }
        // Rows are read after the API has been disposed.
        return Consultas.SelectMany(sql => Banco.Linhas(banco, sql)).ToList();
    }

    [Fact]
    public async Task Jdbc_MigraValidaTokenENumeraComoOdbc()
    {
        // Dropping APS, APA and EXEMPLO makes the migrations run from the start on "smart"; the
        // DELETEs make both runs start from the same empty data.
        Banco.Executa(Smart, "DROP TABLE IF EXISTS APS, APA, EXEMPLO", "DELETE FROM CNT", "DELETE FROM GRW",
            "DELETE FROM NWA", "DELETE FROM LWL");

        var porJdbc = await IniciaERequisita(Smart, useJdbc: true);
        var porOdbc = await IniciaERequisita(Banco.Novo("odbc"), useJdbc: false);

        // Migrations leave APS rows for 1.0.0 and 1.1.0, and the "aps" counter in CNT at 2.
        Assert.Contains("1|Exemplo|1.0.0", porJdbc);
        Assert.Contains("2|Exemplo|1.1.0", porJdbc);
        Assert.Contains("aps|2", porJdbc);
        // Equal also compares row order, including that of the unordered queries.
        Assert.Equal(porOdbc, porJdbc);
        // Um só registro do driver, por mais conexões que se abram
        Assert.Single((List<java.sql.Driver>)typeof(java.sql.DriverManager)
            .GetField("Drivers", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!);
    }
}
