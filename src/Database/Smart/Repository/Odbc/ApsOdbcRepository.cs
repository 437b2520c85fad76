/*
 * Keeps the APS table over ODBC by building SQL as interpolated strings and running it through
 * ExecuteAsync and QueryAsync from ConnectionOdbcRepository on the TransactionContextOdbc given to
 * the constructor. Add, Update and Delete block on the task. Exists and GetLastVersaoExecutada
 * read rows using the alias list from GetColunasSelect. ExecutarScript passes raw SQL straight
 * through.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class ApsOdbcRepository(TransactionContextOdbc ctx) :
    ConnectionOdbcRepository(ctx),
    IApsOdbcRepository
{
    public void Add(Aps tabela)
    {
        var sql = $@"INSERT INTO APS(APS_ID,
                                     APS_NOME,
                                     APS_VERSAO,
                                     APS_EXECUTADO)
                    VALUES({tabela.ApsId},
                           '{tabela.ApsNome}',
                           '{tabela.ApsVersao}',
                           '{tabela.ApsExecutado:yyyy-MM-dd HH:mm:ss}')";

        ExecuteAsync(sql).Wait();
    }

    public void Delete(Aps tabela)
    {
        var sql = $"DELETE FROM APS WHERE APS_ID = {tabela.ApsId}";
        ExecuteAsync(sql).Wait();
    }

    /// <summary>
    /// Executa um Script no Banco de Dados
    /// </summary>
    /// <param name="sql">Script SQL para ser executado</param>
    /// <returns></returns>
    public async Task ExecutarScript(string sql)
    {
        // The script text is sent exactly as given, with no quoting or checks added.
        await ExecuteAsync(sql);
    }

    /// <summary>
    /// Verifica se ja existe um aps;
    /// </summary>
    /// <param name="api">Nome da Api atual</param>
    /// <param name="versao">Versao do aps que está sendo chamado</param>
    /// <returns>True se existir</returns>
    public async Task<bool> Exists(string api, string versao)
    {
        // Only name and version are matched here. Exists only tests whether any row came back.
        var sql = $@"SELECT {GetColunasSelect()}
                    FROM APS
                   WHERE APS_VERSAO = '{versao}'
                     AND APS_NOME = '{api}'";

        var result = await QueryAsync<Aps>(sql);

        return result.Any();
    }

    /// <summary>
    /// Each alias equals an Aps property name, so a result row lines up with the Aps model by name.
    /// </summary>
    public string GetColunasSelect() =>
        @"APS_ID As ApsId,
         APS_NOME As ApsNome,
         APS_VERSAO As ApsVersao,
         APS_EXECUTADO As ApsExecutado";

    /// <summary>
    /// Busca a ultima versão do aps.
    /// </summary>
    /// <returns></returns>
    public async Task<string?> GetLastVersaoExecutada(string api)
    {
        // ORDER BY APS_ID DESC puts the highest id first, and that row's version is taken as the
        // latest. For example, with ids 3 and 7 for the api, row 7's version is returned. When
        // there are no rows the result is null.
        var sql = $@"SELECT {GetColunasSelect()}
                       FROM APS
                      WHERE APS_NOME = '{api}'
                   ORDER BY APS_ID DESC";

        var result = await QueryAsync<Aps>(sql);

        return result.FirstOrDefault()?.ApsVersao;
    }

    public void Update(Aps tabela)
    {
        var sql = $@"UPDATE APS
                        SET APS_NOME = '{tabela.ApsNome}',
                            APS_VERSAO = '{tabela.ApsVersao}',
                            APS_EXECUTADO = '{tabela.ApsExecutado:yyyy-MM-dd HH:mm:ss}'
                      WHERE APS_ID = {tabela.ApsId}";
        ExecuteAsync(sql).Wait();
    }
}
