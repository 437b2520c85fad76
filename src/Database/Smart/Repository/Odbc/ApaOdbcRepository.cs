/*
 * Stores and reads rows of the APA table over ODBC by building SQL statements as interpolated
 * strings and passing them to ExecuteAsync and QueryAsync from ConnectionOdbcRepository, which
 * works on the TransactionContextOdbc given to the constructor. Add, Update and Delete block on
 * the returned task, while Exists is awaited. GetColunasSelect supplies the aliased column list
 * used by the select.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class ApaOdbcRepository(TransactionContextOdbc ctx) :
    ConnectionOdbcRepository(ctx),
    IApaOdbcRepository
{
    public void Add(Apa tabela)
    {
        // Text values are wrapped in single quotes, and ApaExecutado is written as year-month-day
        // followed by 24-hour time. The InsereStringSeNulo result goes in unquoted, so whatever
        // text it returns becomes part of the statement as is.
        var sql = $@"INSERT INTO APA(APA_ID,
                                     APA_NOME,
                                     APA_VERSAO,
                                     APA_COMANDO,
                                     APA_EXECUTADO,
                                     APA_STATUS,
                                     APA_ERRO)
                    VALUES({tabela.ApaId},
                           '{tabela.ApaNome}',
                           '{tabela.ApaVersao}',
                           '{tabela.ApaComando}',
                           '{tabela.ApaExecutado:yyyy-MM-dd HH:mm:ss}',
                           '{tabela.ApaStatus}',
                           {InsereStringSeNulo(tabela.ApaErro)})";

        // Wait blocks the caller until the statement finishes. A failure surfaces as an
        // AggregateException wrapping the original one.
        ExecuteAsync(sql).Wait();
    }

    public void Delete(Apa tabela)
    {
        var sql = $"DELETE FROM APA WHERE APA_ID = {tabela.ApaId}";

        ExecuteAsync(sql).Wait();
    }

    /// <summary>
    /// Verifica se ja existe um aps;
    /// </summary>
    /// <param name="api">Nome da Api atual</param>
    /// <param name="versao">Versao do aps que está sendo chamado</param>
    /// <param name="nomeComando">Nome do comando do aps</param>
    /// <returns>True se existir</returns>
    public async Task<bool> Exists(string api, string versao, string nomeComando)
    {
        // A row counts only when version, name and command all match and APA_STATUS is exactly
        // 'OK'. Rows with any other status are ignored.
        var sql = $@"SELECT {GetColunasSelect()}
                    FROM APA
                   WHERE APA_VERSAO = '{versao}'
                     AND APA_NOME = '{api}'
                     AND APA_COMANDO = '{nomeComando}'
                     AND APA_STATUS = 'OK'";

        var result = await QueryAsync<Aps>(sql);

        return result.Any();
    }

    public string GetColunasSelect() =>
        @"APA_ID As ApaId,
         APA_NOME As ApaNome,
         APA_VERSAO As ApaVersao,
         APA_COMANDO As ApaComando,
         APA_EXECUTADO As ApaExecutado,
         APA_STATUS As ApaStatus,
         APA_ERRO As ApaErro";

    public void Update(Apa tabela)
    {
        // Every column except APA_ID is overwritten from the model. If no row has that id, nothing
        // changes.
        var sql = $@"UPDATE APA
                        SET APA_NOME = '{tabela.ApaNome}',
                            APA_VERSAO = '{tabela.ApaVersao}',
                            APA_COMANDO = '{tabela.ApaComando}',
                            APA_EXECUTADO = '{tabela.ApaExecutado:yyyy-MM-dd HH:mm:ss}',
                            APA_STATUS = '{tabela.ApaStatus}',
                            APA_ERRO = {InsereStringSeNulo(tabela.ApaErro)}
                      WHERE APA_ID = {tabela.ApaId}";
        ExecuteAsync(sql).Wait();
    }
}
