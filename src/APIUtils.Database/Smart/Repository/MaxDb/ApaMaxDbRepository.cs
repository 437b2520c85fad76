/*
 * Persists rows of the APA table through the shared ConnectionMaxDbRepository helpers. Add, Update
 * and Delete build SQL and block until ExecuteAsync finishes, while Exists queries asynchronously.
 * Text columns go as Dapper parameters after ValorTexto turns null into an empty string; the id
 * and the execution time are written straight into the SQL text. None of these methods commits, so
 * the caller must call Commit on the shared transaction context for the changes to persist.
 */
using APIUtils.Database.Smart.Repository.MaxDb.Interface;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class ApaMaxDbRepository : ConnectionMaxDbRepository, IApaMaxDbRepository
{
    public ApaMaxDbRepository(TransactionContextMaxDb ctx) : base(ctx)
    {
    }

    public void Add(Model.Apa tabela)
    {
        // ApaExecutado is written as a quoted 24-hour yyyy-MM-dd HH:mm:ss literal, so any fraction
        // of a second is dropped. The ?Name? markers are Dapper pseudo-positional parameters,
        // filled from the anonymous object's members of the same name.
        string sql = $@"INSERT INTO APA(APA_ID,
                                     APA_NOME,
                                     APA_VERSAO,
                                     APA_COMANDO,
                                     APA_EXECUTADO,
                                     APA_STATUS,
                                     APA_ERRO)
                    VALUES({tabela.ApaId},
                           ?ApaNome?,
                           ?ApaVersao?,
                           ?ApaComando?,
                           '{tabela.ApaExecutado:yyyy-MM-dd HH:mm:ss}',
                           ?ApaStatus?,
                           ?ApaErro?)";

        // Wait blocks the caller until the insert ends. On failure the base class has already
        // rolled back the shared transaction, and the exception surfaces wrapped in an
        // AggregateException.
        ExecuteAsync(sql, new
        {
            ApaNome = ValorTexto(tabela.ApaNome),
            ApaVersao = ValorTexto(tabela.ApaVersao),
            ApaComando = ValorTexto(tabela.ApaComando),
            ApaStatus = ValorTexto(tabela.ApaStatus),
            ApaErro = tabela.ApaErro
        }).Wait();
    }

    public void Delete(Model.Apa tabela)
    {
        string sql = $"DELETE FROM APA WHERE APA_ID = {tabela.ApaId}";

        ExecuteAsync(sql).Wait();
    }

    /// <summary>
    /// Returns true when at least one row matches all three of name, version and command; null
    /// arguments are compared as empty strings.
    /// </summary>
    public async Task<bool> Exists(string api, string versao, string nomeComando)
    {
        string sql = $@"SELECT {GetColunasSelect()}
                    FROM APA
                   WHERE APA_VERSAO = ?Versao?
                     AND APA_NOME = ?Nome?
                     AND APA_COMANDO = ?Comando?";

        var list = await QueryAsync<Model.Aps>(sql, new
        {
            Versao = ValorTexto(versao),
            Nome = ValorTexto(api),
            Comando = ValorTexto(nomeComando)
        });

        return list.Any();
    }

    public string GetColunasSelect()
    {
        return @"APA_ID As ApaId,
         APA_NOME As ApaNome,
         APA_VERSAO As ApaVersao,
         APA_COMANDO As ApaComando,
         APA_EXECUTADO As ApaExecutado,
         APA_STATUS As ApaStatus,
         APA_ERRO As ApaErro";
    }

    public void Update(Model.Apa tabela)
    {
        var sql = $@"UPDATE APA
                        SET APA_NOME = ?ApaNome?,
                            APA_VERSAO = ?ApaVersao?,
                            APA_COMANDO = ?ApaComando?,
                            APA_EXECUTADO = '{tabela.ApaExecutado:yyyy-MM-dd HH:mm:ss}',
                            APA_STATUS = ?ApaStatus?,
                            APA_ERRO = ?ApaErro?
                      WHERE APA_ID = {tabela.ApaId}";

        ExecuteAsync(sql, new
        {
            ApaNome = ValorTexto(tabela.ApaNome),
            ApaVersao = ValorTexto(tabela.ApaVersao),
            ApaComando = ValorTexto(tabela.ApaComando),
            ApaStatus = ValorTexto(tabela.ApaStatus),
            ApaErro = tabela.ApaErro
        }).Wait();
    }
}
