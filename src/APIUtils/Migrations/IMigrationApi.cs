/*
 * Migration api contract: it reports a version and an api name, writes success, error and email
 * logs, and receives a DI scope through SetScope.
 */
using Microsoft.Extensions.DependencyInjection;

namespace APIUtils.Migrations;

public interface IMigrationApi
{
    string GetVersion();
    string GetApi();
    Task InserirLog(string versao);
    Task InserirLogErro(string versao, string comando, string erro);
    Task InserirEmailErro(string erro);
    void SetScope(IServiceScope scope);
}
