/*
 * Inserts NWA rows and waits synchronously for completion. NwaId is interpolated into the SQL,
 * while the description and XML fill the two ? markers in that order. No commit is issued, so an
 * ODBC insert stays pending in the context transaction.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc;

public class NwaOdbcRepository : ConnectionOdbcRepository, INwaOdbcRepository
{
    public NwaOdbcRepository(TransactionContextOdbc context) : base(context) { }

    public void Add(Nwa tabela)
    {
        var sql = @$"INSERT INTO NWA (NWA_ID,
                                      NWA_DESCRICAO,
                                      NWA_XML)
                    VALUES ({tabela.NwaId},
                            ?,
                            ?)";
        ExecuteAsync(sql, tabela.NwaDescricao, tabela.NwaXml).Wait();
    }

    public string GetColunasSelect()
    {
        return @"NWA.NWA_ID AS NwaId,
         NWA.NWA_DESCRICAO AS NwaDescricao,
         NWA.NWA_XML AS NwaXml";
    }
}
