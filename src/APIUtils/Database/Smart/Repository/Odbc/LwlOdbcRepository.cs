/*
 * Inserts LWL rows, blocking until the base class's asynchronous ExecuteAsync finishes. It never
 * commits, so over ODBC the row stays in the context transaction until other code commits it. A
 * later failing statement on the same context would roll the row back.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class LwlOdbcRepository : ConnectionOdbcRepository, ILwlOdbcRepository
{
    public LwlOdbcRepository(TransactionContextOdbc context) : base(context) { }

    /// <summary>
    /// LwlId, LwlGrSesId and both NWA ids are interpolated straight into the SQL text, and LwlDthr
    /// goes in as a quoted timestamp. The seven string values fill the ? markers in this order:
    /// login, URL, method, LWL_B2B_PADRAO, message, table, key.
    /// </summary>
    public void Add(Lwl tabela)
    {
        var sql = @$"INSERT INTO LWL (LWL_ID,
                                      LWL_DTHR,
                                      LWL_USR_LOGIN,
                                      LWL_GR_SES_ID,
                                      LWL_URL,
                                      LWL_METHOD,
                                      LWL_NWA_ID_ENVIO,
                                      LWL_NWA_ID_RETORNO,
                                      LWL_B2B_PADRAO,
                                      LWL_MSG,
                                      LWL_TABELA,
                                      LWL_CHAVE)
                    VALUES ({tabela.LwlId},
                            {InsereDateTime(tabela.LwlDthr)},
                            ?,
                            {tabela.LwlGrSesId},
                            ?,
                            ?,
                            {tabela.LwlNwaIdEnvio},
                            {tabela.LwlNwaIdRetorno},
                            ?,
                            ?,
                            ?,
                            ?)";
        // Wait surfaces a failure as an AggregateException wrapping the original exception.
        ExecuteAsync(sql,
            tabela.LwlUsrLogin,
            tabela.LwlUrl,
            tabela.LwlMethod,
            tabela.LwlB2bPadrao,
            tabela.LwlMsg,
            tabela.LwlTabela,
            tabela.LwlChave).Wait();
    }

    public string GetColunasSelect()
    {
        return @"LWL.LWL_ID AS LwlId,
         LWL.LWL_DTHR AS LwlDthr,
         LWL.LWL_USR_LOGIN AS LwlUsrLogin,
         LWL.LWL_GR_SES_ID AS LwlGrSesId,
         LWL.LWL_URL AS LwlUrl,
         LWL.LWL_METHOD AS LwlMethod,
         LWL.LWL_NWA_ID_ENVIO AS LwlNwaIdEnvio,
         LWL.LWL_NWA_ID_RETORNO AS LwlNwaIdRetorno,
         LWL.LWL_B2B_PADRAO AS LwlB2bPadrao,
         LWL.LWL_MSG AS LwlMsg,
         LWL.LWL_TABELA AS LwlTabela,
         LWL.LWL_CHAVE AS LwlChave";
    }
}
