using APIUtils.Database.Common;
using APIUtils.Database.Smart.Repository.MaxDb.Interface;
using System.Data.Odbc;
using Dapper;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class CntMaxDbRepository : ConnectionMaxDbRepository, ICntMaxDbRepository, IMaxDbRepository
{
    public CntMaxDbRepository(TransactionContextMaxDb ctx) : base(ctx)
    {
    }

    /// <summary>
    /// Método utilizado para gerar o próximo número da tabela CNT. Usa uma conexão e uma transação próprias, confirmadas ao final, para que o número gerado não dependa da transação compartilhada
    /// </summary>
    /// <param name="cntTipo">Tipo do número</param>
    /// <param name="cntSerie">Série do número</param>
    /// <returns>Próximo número, ou 0 quando o banco não é MaxDB</returns>
    public async Task<int> GenerateNext(string cntTipo, short cntSerie)
    {
        // Other databases get 0 without any connection being opened.
        var settings = new DatabaseSettings();

        if (settings.DatabaseType != DatabaseType.MaxDb)
            return 0;
        
        using var conexao = new OdbcConnection(settings.ReadDbConnection());

        await conexao.OpenAsync();

        using var transacao = conexao.BeginTransaction();

        // ?CntTipo? is Dapper's pseudo-positional form, since ODBC binds parameters by position;
        // FOR UPDATE holds the row lock until commit or rollback.
        string sql = $@"SELECT CNT_NUM 
                          FROM CNT
                          WHERE CNT_TIPO = ?CntTipo?
                            AND CNT_SERIE = {cntSerie}
                          FOR UPDATE";

        // With no matching row this yields 0, so the first number generated is 1.
        int cntNum = await conexao.QueryFirstOrDefaultAsync<int>(sql, param: new { CntTipo = ValorTexto(cntTipo) }, transaction: transacao);
            
        cntNum++;
        string executeSql = "";

        // A value of 1 here means the read found no row, so the counter row is created.
        if (cntNum == 1)
            executeSql = $@"INSERT INTO CNT(CNT_TIPO, CNT_SERIE, CNT_NUM)
                            VALUES (?CntTipo?, {cntSerie}, {cntNum})";
        else
            executeSql = $@"UPDATE CNT
                          SET CNT_NUM = {cntNum}
                          WHERE CNT_TIPO = ?CntTipo?
                            AND CNT_SERIE = {cntSerie}";

        try
        {
            await conexao.ExecuteAsync(executeSql, param: new { CntTipo = ValorTexto(cntTipo) }, transaction: transacao);
        }
        catch (OdbcException ex) when (ex.Errors[0].SQLState is "23000" or "40001")
        {
            // Outra chamada criou o mesmo contador ao mesmo tempo: gera de novo sobre a linha que ela criou
            transacao.Rollback();
            return await GenerateNext(cntTipo, cntSerie);
        }
            
        transacao.Commit();

        return cntNum;
    }
    
    public string GetColunasSelect()
    {
        return @"CNT.CNT_TIPO AS CntTipo,
         CNT.CNT_SERIE AS CntSerie,
         CNT.CNT_NUM AS CntNum";
    }
}
