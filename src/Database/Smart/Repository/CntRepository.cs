/*
 * Forwards counter generation to the ODBC or the SQL Server/Oracle repository, chosen by IsOdbc on
 * each call.
 */
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository
{
    public class CntRepository(ICntSqlServerOracleRepository repoServerOracle, ICntOdbcRepository repoOdbc, ITenantsService tenantsService) : ICntRepository
    {
        private readonly ICntSqlServerOracleRepository _repoServerOracle = repoServerOracle;
        private readonly ICntOdbcRepository _repoOdbc = repoOdbc;
        private readonly ITenantsService _tenantsService = tenantsService;

        /// <summary>
        /// Returns the backend's next int for the given counter type and series, and
        /// LoggerRepository calls it with "NWA" or "LWL" and series 0. On failure the rethrown
        /// message names both arguments, for example "NWA, 0", before the inner message.
        /// </summary>
        public async Task<int> GenerateNext(string cntTipo, short cntSerie)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.GenerateNext(cntTipo, cntSerie);
                }
                else
                {
                    return await _repoServerOracle.GenerateNext(cntTipo, cntSerie);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro Cnt GenerateNext: {cntTipo}, {cntSerie}: " + ex.Message);
            };
        }
    }
}
