/*
 * Entity Framework Core repository for Apa on the shared SmartDbContext, which it also hands to
 * the generic base class.
 */
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle
{
    public class ApaSqlServerOracleRepository(SmartDbContext _context) 
        : RepositorySmartDbContext<Apa>(_context), IApaSqlServerOracleRepository
    {
        public async Task<bool> Exists(string api, string versao, string nomeComando)
        {
            // Matches name, version, command and status "OK", loads every matching row, and then
            // tests the count, so rows with any other status are not counted.
            var exists = await _context.Apas
                .Where(x => x.ApaNome == api && x.ApaVersao == versao && x.ApaComando == nomeComando && x.ApaStatus == "OK")
                .ToListAsync();

            return exists.Count > 0;
        }
    }
}
