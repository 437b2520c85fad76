/*
 * Records in the APS table which API versions have been applied, and runs raw scripts inside the
 * same transaction as that bookkeeping. Writes go through the base ExecuteAsync and reads through
 * QueryAsync mapped onto Model.Aps. Nothing here commits, so a caller can run a script, add its
 * APS row and then commit both at once.
 */
using APIUtils.Database.Smart.Repository.MaxDb.Interface;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class ApsMaxDbRepository : ConnectionMaxDbRepository, IApsMaxDbRepository
{
    public ApsMaxDbRepository(TransactionContextMaxDb ctx) : base(ctx)
    {
    }

    public void Add(Model.Aps tabela)
    {
        // The execution time is inlined as a yyyy-MM-dd HH:mm:ss literal, which loses any fraction
        // of a second.
        string sql = $@"INSERT INTO APS(APS_ID,
                                     APS_NOME,
                                     APS_VERSAO,
                                     APS_EXECUTADO)
                    VALUES({tabela.ApsId},
                           ?ApsNome?,
                           ?ApsVersao?,
                           '{tabela.ApsExecutado:yyyy-MM-dd HH:mm:ss}')";

        ExecuteAsync(sql, new
        {
            ApsNome = ValorTexto(tabela.ApsNome),
            ApsVersao = ValorTexto(tabela.ApsVersao)
        }).Wait();
    }

    public void Delete(Model.Aps tabela)
    {
        string sql = $"DELETE FROM APS WHERE APS_ID = {tabela.ApsId}";

        ExecuteAsync(sql).Wait();
    }

    /// <summary>
    /// Runs the given SQL verbatim with no parameters. If it fails, the base class rolls back the
    /// whole shared transaction before rethrowing.
    /// </summary>
    public async Task ExecutarScript(string sql)
    {            
        await ExecuteAsync(sql);
    }

    public async Task<bool> Exists(string api, string versao)
    {
        string sql = $@"SELECT {GetColunasSelect()}
                    FROM APS
                   WHERE APS_VERSAO = ?Versao?
                     AND APS_NOME = ?Nome?";

        var list = await QueryAsync<Model.Aps>(sql, new
        {
            Versao = ValorTexto(versao),
            Nome = ValorTexto(api)
        });

        return list.Any();
    }

    public string GetColunasSelect()
    {
        return @"APS_ID As ApsId,
         APS_NOME As ApsNome,
         APS_VERSAO As ApsVersao,
         APS_EXECUTADO As ApsExecutado";
    }

    /// <summary>
    /// Reads every APS row in descending APS_ID order and keeps the first, so the highest id wins.
    /// Returns null when the table is empty or when that row has no version.
    /// </summary>
    public async Task<string?> GetLastVersaoExecutada()
    {
        string sql = $@"SELECT {GetColunasSelect()}
                       FROM APS
                   ORDER BY APS_ID DESC";

        var list = await QueryAsync<Model.Aps>(sql);

        string? versao = list.FirstOrDefault()?.ApsVersao;

        return versao;
    }

    public void Update(Model.Aps tabela)
    {
        var sql = $@"UPDATE APS
                        SET APS_NOME = ?ApsNome?,
                            APS_VERSAO = ?ApsVersao?,
                            APS_EXECUTADO = '{tabela.ApsExecutado:yyyy-MM-dd HH:mm:ss}'
                      WHERE APS_ID = {tabela.ApsId}";

        ExecuteAsync(sql, new
        {
            ApsNome = ValorTexto(tabela.ApsNome),
            ApsVersao = ValorTexto(tabela.ApsVersao)
        }).Wait();
    }
}
