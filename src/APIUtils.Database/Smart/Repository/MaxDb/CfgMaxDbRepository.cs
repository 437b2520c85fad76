/*
 * Checks whether the CFG table holds any row: Get selects the CFG_EMP column, maps each row
 * through the base QueryAsync and returns true when at least one came back.
 */
using APIUtils.Database.Smart.Repository.MaxDb.Interface;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class CfgMaxDbRepository : ConnectionMaxDbRepository, ICfgMaxDbRepository, IMaxDbRepository
{
    public CfgMaxDbRepository(TransactionContextMaxDb ctx) : base(ctx)
    {
    }

    public async Task<bool> Get()
    {
        string sql = $@"SELECT {GetColunasSelect()}
                    FROM CFG";

        var list = await QueryAsync<Model.Ini>(sql);

        return list.Any();
    }

    public string GetColunasSelect()
    {
        return @"CFG.CFG_EMP AS CfgEmp";
    }
}
