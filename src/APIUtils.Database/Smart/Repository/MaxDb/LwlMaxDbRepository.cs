/*
 * Writes rows to the LWL table, each holding a time, user login, session id, URL, method, message,
 * table, key and two NWA ids. Add builds the INSERT with the id, the session and both NWA ids
 * inlined as numbers and the timestamp as a literal. It sends every text column as a Dapper
 * parameter and blocks until it finishes, without committing.
 */
using APIUtils.Database.Smart.Repository.MaxDb.Interface;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class LwlMaxDbRepository : ConnectionMaxDbRepository, ILwlMaxDbRepository, IMaxDbRepository
{
    public LwlMaxDbRepository(TransactionContextMaxDb ctx) : base(ctx)
    {
    }

    public void Add(Model.Lwl tabela)
    {
        string sql = $@"INSERT INTO LWL (LWL_ID,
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
                            '{tabela.LwlDthr:yyyy-MM-dd HH:mm:ss}',
                            ?LwlUsrLogin?,
                            {tabela.LwlGrSesId},
                            ?LwlUrl?,
                            ?LwlMethod?,
                            {tabela.LwlNwaIdEnvio},
                            {tabela.LwlNwaIdRetorno},
                            ?LwlB2bPadrao?,
                            ?LwlMsg?,
                            ?LwlTabela?,
                            ?LwlChave?)";

        // ValorTexto turns null text fields such as LwlMsg into empty strings, so those columns
        // get '' instead of NULL. On failure the base class rolls back the shared transaction, and
        // Wait rethrows the error inside an AggregateException.
        ExecuteAsync(sql, new
        {
            LwlUsrLogin = ValorTexto(tabela.LwlUsrLogin),
            LwlUrl = ValorTexto(tabela.LwlUrl),
            LwlMethod = ValorTexto(tabela.LwlMethod),
            LwlB2bPadrao = ValorTexto(tabela.LwlB2bPadrao),
            LwlMsg = ValorTexto(tabela.LwlMsg),
            LwlTabela = ValorTexto(tabela.LwlTabela),
            LwlChave = ValorTexto(tabela.LwlChave)
        }).Wait();
    }

    /// <summary>
    /// The aliases match the Model.Lwl property names so that TrataRetorno can map rows by name.
    /// </summary>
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
