/*
 * Inserts rows of the NWA table, each an id with a description and an XML text. The id is inlined
 * into the SQL, while both texts go as Dapper parameters with null turned into an empty string.
 * Add blocks until done and does not commit.
 */
using APIUtils.Database.Smart.Repository.MaxDb.Interface;

namespace APIUtils.Database.Smart.Repository.MaxDb;

public class NwaMaxDbRepository : ConnectionMaxDbRepository, INwaMaxDbRepository, IMaxDbRepository
{
    public NwaMaxDbRepository(TransactionContextMaxDb ctx) : base(ctx)
    {
    }

    public void Add(Model.Nwa tabela)
    {
        string sql = $@"INSERT INTO NWA (NWA_ID,
                                      NWA_DESCRICAO,
                                      NWA_XML)
                    VALUES ({tabela.NwaId},
                            ?NwaDescricao?,
                            ?NwaXml?)";

        ExecuteAsync(sql, new
        {
            NwaDescricao = ValorTexto(tabela.NwaDescricao),
            NwaXml = ValorTexto(tabela.NwaXml)
        }).Wait();
    }

    public string GetColunasSelect()
    {
        return @"NWA.NWA_ID AS NwaId,
         NWA.NWA_DESCRICAO AS NwaDescricao,
         NWA.NWA_XML AS NwaXml";
    }
}
