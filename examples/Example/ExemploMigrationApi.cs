/*
 * Implements IMigrationApi for the example. It reports the API name and version from ExemploSetup.
 * Each migration event (a created version, a failed command or a failed alert e-mail) is written
 * to the logger rather than stored, and every method returns an already completed task.
 */
using APIUtils.Migrations;

namespace Example;

public class ExemploMigrationApi(ILogger<ExemploMigrationApi> logger) : IMigrationApi
{
    public string GetApi() => ExemploSetup.ApiName;

    public string GetVersion() => ExemploSetup.ApiVersion;

    public Task InserirLog(string versao)
    {
        logger.LogInformation("Versão {Versao} do banco criada.", versao);
        return Task.CompletedTask;
    }

    public Task InserirLogErro(string versao, string comando, string erro)
    {
        logger.LogError("Erro no comando da versão {Versao}: {Comando}: {Erro}", versao, comando, erro);
        return Task.CompletedTask;
    }

    public Task InserirEmailErro(string erro)
    {
        logger.LogError("Erro ao enviar o e-mail de alerta: {Erro}", erro);
        return Task.CompletedTask;
    }

    public void SetScope(IServiceScope scope)
    {
    }
}
