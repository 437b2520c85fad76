/*
 * Looks up one Ini entry by section and key through the ODBC or the SQL Server/Oracle repository,
 * selected by IsOdbc on each call.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository
{
    public class IniRepository(IIniSqlServerOracleRepository repoServerOracle, IIniOdbcRepository repoOdbc, ITenantsService tenantsService) : IIniRepository
    {
        private readonly IIniSqlServerOracleRepository _repoServerOracle = repoServerOracle;
        private readonly IIniOdbcRepository _repoOdbc = repoOdbc;
        private readonly ITenantsService _tenantsService = tenantsService;

        /// <summary>
        /// A null result from the backend is returned unchanged, so callers must handle it. Only
        /// thrown exceptions are wrapped, with section and key in the message to identify the
        /// failed lookup.
        /// </summary>
        public async Task<Ini?> FindBySectionAndKey(string section, string key)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.FindBySectionAndKey(section, key);
                }
                else
                {
                    return await _repoServerOracle.FindBySectionAndKey(section, key);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro Ini FindBySectionAndKey: {section}, {key}. Erro: " + ex.Message);
            };
        }
    }
}
