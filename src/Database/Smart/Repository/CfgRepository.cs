/*
 * Forwards three configuration reads to the ODBC or the SQL Server/Oracle repository, picking the
 * backend through IsOdbc each time a method runs. Results are returned as the backend produced
 * them, and a backend failure becomes a plain Exception whose message starts with the method name
 * followed by the inner message.
 */
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository
{
    public class CfgRepository(ICfgSqlServerOracleRepository repoServerOracle, ICfgOdbcRepository repoOdbc, ITenantsService tenantsService) : ICfgRepository
    {
        private readonly ICfgSqlServerOracleRepository _repoServerOracle = repoServerOracle;
        private readonly ICfgOdbcRepository _repoOdbc = repoOdbc;
        private readonly ITenantsService _tenantsService = tenantsService;

        /// <summary>
        /// The bool comes straight from the backend's Get, and this wrapper adds no check or
        /// default of its own.
        /// </summary>
        public async Task<bool> Get()
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.Get();
                }
                else
                {
                    return await _repoServerOracle.Get();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro Cfg Get: " + ex.Message);
            };
        }

        /// <summary>
        /// GetCnpj and GetEmpresa declare a non-nullable string but do not check the backend value,
        /// so whatever it returns, including an empty string, is passed on.
        /// </summary>
        public async Task<string> GetCnpj()
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.GetCnpj();
                }
                else
                {
                    return await _repoServerOracle.GetCnpj();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro Cfg GetCnpj: " + ex.Message);
            };
        }

        public async Task<string> GetEmpresa()
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.GetEmpresa();
                }
                else
                {
                    return await _repoServerOracle.GetEmpresa();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro Cfg GetEmpresa: " + ex.Message);
            };
        }
    }
}
