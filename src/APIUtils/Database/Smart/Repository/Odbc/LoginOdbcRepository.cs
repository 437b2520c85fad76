/*
 * Looks up and inserts GRW rows through the base repository. FindByToken matches GRW_GUID and
 * returns null when nothing matches.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class LoginOdbcRepository : ConnectionOdbcRepository, ILoginOdbcRepository
{
    public LoginOdbcRepository(TransactionContextOdbc context) : base(context) { }

    public async Task<Grw> FindByToken(string token)
    {
        var sql = @$"SELECT {GetColunasSelect()}
                    FROM GRW
                    WHERE GRW_GUID = ?";
        return await QueryFirstOrDefaultAsync<Grw>(sql, token);
    }

    /// <summary>
    /// Each alias must match a Grw property name, ignoring case, or the base class will not copy
    /// that column onto the model.
    /// </summary>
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

    /// <summary>
    /// The date and integer columns are spliced in as literals, with NULL for missing values, while
    /// the six string columns use ? markers. The arguments below must follow the order of those
    /// remaining markers: GrwGuid, GrwStatus, GrwUsrLogin, GrwApp, GrwGrwGuid, GrwGuidRenew.
    /// </summary>
    public async Task Add(Grw tabela)
    {
        var sql = @$"INSERT INTO GRW(GRW_GUID,
                                     GRW_STATUS,
                                     GRW_USR_LOGIN,
                                     GRW_DTHR,
                                     GRW_APP,
                                     GRW_GR_SES_ID,
                                     GRW_GRW_GUID,
                                     GRW_GUID_RENEW,
                                     GRW_DTHR_FINALIZADA)
                    VALUES (?,
                            ?,
                            ?,
                            {InsereDateTime(tabela.GrwDthr)},
                            ?,
                            {InsereIntegerSeNulo(tabela.GrwGrSesId)},
                            ?,
                            ?,
                            {InsereDateTimeSeNulo(tabela.GrwDthrFinalizada)})";
        await ExecuteAsync(sql,
            tabela.GrwGuid,
            tabela.GrwStatus,
            tabela.GrwUsrLogin,
            tabela.GrwApp,
            tabela.GrwGrwGuid,
            tabela.GrwGuidRenew);
        // Commits right after the insert, so a later rollback on the same context does not undo
        // this row. In JDBC mode this call returns at once.
        await Commit();
    }
}
