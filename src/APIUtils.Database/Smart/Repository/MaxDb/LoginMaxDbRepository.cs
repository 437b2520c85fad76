/*
 * Reads and inserts rows of the GRW table, which are keyed by GRW_GUID and carry a user login,
 * status, app and session data. FindByToken looks a token up through the base
 * QueryFirstOrDefaultAsync. Add inserts a row and then commits at once, unlike the other
 * repositories, which leave committing to the caller.
 */
using APIUtils.Database.Smart.Repository.MaxDb.Interface;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class LoginMaxDbRepository : ConnectionMaxDbRepository, ILoginMaxDbRepository, IMaxDbRepository
{
    public LoginMaxDbRepository(TransactionContextMaxDb ctx) : base(ctx)
    {
    }

    /// <summary>
    /// Yields the unquoted SQL keyword NULL for a missing value so the column really gets NULL, and
    /// otherwise the number's text, so 7 gives 7.
    /// </summary>
    private static string InsereIntegerSeNulo(int? valor)
    {
        return valor == null ? "NULL" : $"{valor}";
    }

    /// <summary>
    /// Same rule for dates: NULL unquoted, or a quoted yyyy-MM-dd HH:mm:ss literal without
    /// fractions of a second.
    /// </summary>
    private static string InsereDateTimeSeNulo(DateTime? valor)
    {
        return valor == null ? "NULL" : $"'{valor:yyyy-MM-dd HH:mm:ss}'";
    }

    public async Task<Model.Grw?> FindByToken(string token)
    {
        string sql = $@"SELECT {GetColunasSelect()}
                    FROM GRW
                    WHERE GRW_GUID = ?Token?";
            
        // Returns null when no row has this token.
        return await QueryFirstOrDefaultAsync<Model.Grw>(sql, new { Token = ValorTexto(token) });
    }

    public string GetColunasSelect()
    {
        return @"GRW.GRW_GUID AS GrwGuid,
        GRW.GRW_STATUS AS GrwStatus,
        GRW.GRW_USR_LOGIN AS GrwUsrLogin,
        GRW.GRW_DTHR AS GrwDthr,
        GRW.GRW_APP AS GrwApp,
        GRW.GRW_GR_SES_ID AS GrwGrSesId,
        GRW.GRW_GRW_GUID AS GrwGrwGuid,
        GRW.GRW_GUID_RENEW AS GrwGuidRenew,
        GRW.GRW_DTHR_FINALIZADA AS GrwDthrFinalizada";
    }

    public async Task Add(Model.Grw tabela)
    {
        string sql = $@"INSERT INTO GRW(GRW_GUID,
                                     GRW_STATUS,
                                     GRW_USR_LOGIN,
                                     GRW_DTHR,
                                     GRW_APP,
                                     GRW_GR_SES_ID,
                                     GRW_GRW_GUID,
                                     GRW_GUID_RENEW,
                                     GRW_DTHR_FINALIZADA)
                    VALUES (?GrwGuid?,
                            ?GrwStatus?,
                            ?GrwUsrLogin?,
                            '{tabela.GrwDthr:yyyy-MM-dd HH:mm:ss}',
                            ?GrwApp?,
                            {InsereIntegerSeNulo(tabela.GrwGrSesId)},
                            ?GrwGrwGuid?,
                            ?GrwGuidRenew?,
                            {InsereDateTimeSeNulo(tabela.GrwDthrFinalizada)})";

        await ExecuteAsync(sql, new
        {
            GrwGuid = ValorTexto(tabela.GrwGuid),
            GrwStatus = ValorTexto(tabela.GrwStatus),
            GrwUsrLogin = ValorTexto(tabela.GrwUsrLogin),
            GrwApp = ValorTexto(tabela.GrwApp),
            GrwGrwGuid = ValorTexto(tabela.GrwGrwGuid),
            GrwGuidRenew = ValorTexto(tabela.GrwGuidRenew)
        });

        await Commit();
    }
}
