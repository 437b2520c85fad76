/*
 * Writes three numbered SQL scripts into a MaxDb version folder 1.0.5 under the test output
 * directory, then starts the example API three times on one database. The first start has a broken
 * second script, the second has it corrected, and the third changes nothing. The test checks that
 * scripts run in name order and that the run stops at the failing script, recording the error in
 * APA and sending an alert e-mail. It checks that a later start runs the corrected script and what
 * follows. It checks that a start with nothing new adds no APA or APS rows. The version folder is
 * deleted in all cases.
 */
namespace APIUtils.Tests;

public class MigrationTests
{
    /// <summary>
    /// The folder sits beside the application's own migration scripts; 1.0.5 lies between the 1.0.0
    /// and 1.1.0 that APS ends up listing.
    /// </summary>
    private static readonly string PastaVersao =
        Path.Combine(AppContext.BaseDirectory, "Migrations", "scripts", "MaxDb", "1.0.5");

    /// <summary>
    /// Only the second script's text varies, so the same file names are rewritten with the
    /// corrected SQL.
    /// </summary>
    private static void Scripts(string segundo)
    {
        Directory.CreateDirectory(PastaVersao);
        File.WriteAllText(Path.Combine(PastaVersao, "001_TABELA.sql"), "CREATE TABLE MIGRACAO (ID INTEGER NOT NULL)");
        File.WriteAllText(Path.Combine(PastaVersao, "002_INSERE.sql"), segundo);
        File.WriteAllText(Path.Combine(PastaVersao, "003_INSERE.sql"), "INSERT INTO MIGRACAO (ID) VALUES (3)");
    }

    /// <summary>
    /// Starting and disposing the API at once is enough; the checks below find the migration
    /// results in the database afterwards.
    /// </summary>
    private static async Task Inicia(string banco)
    {
        await using var api = await ExemploApi.Inicia(banco);
    }

    [Fact]
    public async Task Migra_EmOrdem_ParaNoScriptComErro_EOReexecutaCorrigido()
    {
        var banco = Banco.Novo("migracao");
        try
        {
            Scripts("INSERT INTO TABELA_INEXISTENTE (ID) VALUES (2)");
            var alerta = Assert.Single(await Correio.Recebidas(() => Inicia(banco)));

            // After the failure only 1.0.0 is recorded: 1.0.5 stops at 002 and 1.1.0 is not
            // reached.
            Assert.Equal(["1.0.0"], Banco.Linhas(banco, "SELECT APS_VERSAO FROM APS ORDER BY APS_ID"));
            var apa = Banco.Linhas(banco, "SELECT APA_VERSAO, APA_COMANDO, APA_STATUS FROM APA ORDER BY APA_ID");
            Assert.Equal(["1.0.5|001_TABELA.sql|OK", "1.0.5|002_INSERE.sql|Erro"], apa);
            Assert.Contains("TABELA_INEXISTENTE", Banco.Linhas(banco, "SELECT APA_ERRO FROM APA WHERE APA_STATUS = 'Erro'")[0]);
            // The table from 001 exists but stays empty, because 003 never ran.
            Assert.Empty(Banco.Linhas(banco, "SELECT ID FROM MIGRACAO"));
            Assert.Equal("Erro DbSync - API Exemplo", alerta["subject"]!.GetValue<string>());
            Assert.Contains("002_INSERE.sql da versão 1.0.5", alerta["body"]!.GetValue<string>());

            Scripts("INSERT INTO MIGRACAO (ID) VALUES (2)");
            await Inicia(banco);

            // The second start records 1.0.5 and then goes on to 1.1.0.
            Assert.Equal(["1.0.0", "1.0.5", "1.1.0"], Banco.Linhas(banco, "SELECT APS_VERSAO FROM APS ORDER BY APS_ID"));
            // The rows come from the corrected 002 and from 003.
            Assert.Equal(["2", "3"], Banco.Linhas(banco, "SELECT ID FROM MIGRACAO ORDER BY ID"));
            Assert.Equal(["1|PRIMEIRO"], Banco.Linhas(banco, "SELECT * FROM EXEMPLO"));
            var execucoes = Banco.Linhas(banco, "SELECT APA_COMANDO, APA_STATUS FROM APA ORDER BY APA_ID");

            await Inicia(banco);

            // The third start finds nothing to run: APA is unchanged and APS keeps three rows.
            Assert.Equal(execucoes, Banco.Linhas(banco, "SELECT APA_COMANDO, APA_STATUS FROM APA ORDER BY APA_ID"));
            Assert.Equal(3, Banco.Linhas(banco, "SELECT APS_ID FROM APS").Count);
        }
        finally
        {
            // The folder is removed even on failure, so that later starts in other tests do not
            // pick up these scripts.
            Directory.Delete(PastaVersao, true);
        }
    }
}
