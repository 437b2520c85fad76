/*
 * Sends Lwl inserts and commits to the ODBC or the SQL Server/Oracle repository, re-evaluating
 * IsOdbc on each call. LoggerRepository uses it to persist the Lwl built by InsertNwaLwl.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository
{
    public class LwlRepository(ILwlSqlServerOracleRepository repoServerOracle, ILwlOdbcRepository repoOdbc, ITenantsService tenantsService) : ILwlRepository
    {
        private readonly ILwlSqlServerOracleRepository _repoServerOracle = repoServerOracle;
        private readonly ILwlOdbcRepository _repoOdbc = repoOdbc;
        private readonly ITenantsService _tenantsService = tenantsService;

        /// <summary>
        /// Only hands the entity to the backend, which saves it when Commit is awaited. Both calls
        /// reach the same backend only while IsOdbc keeps the same answer.
        /// </summary>
        public void Add(Lwl tabela)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    _repoOdbc.Add(tabela);
                }
                else
                {
                    _repoServerOracle.Add(tabela);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro Lwl Add. Erro: " + ex.Message);
            };
        }

        /// <summary>
        /// Backend failures come back as a plain Exception with the inner message after a fixed
        /// prefix.
        /// </summary>
        public async Task Commit()
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    await _repoOdbc.Commit();
                }
                else
                {
                    await _repoServerOracle.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro Lwl Commit. Erro: " + ex.Message);
            };
        }
    }
}
