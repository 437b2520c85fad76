/*
 * Routes Grw lookup by token and Grw insertion to the ODBC or the SQL Server/Oracle repository,
 * deciding with IsOdbc on every call and wrapping failures in a plain Exception that carries only
 * the inner message.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository
{
    public class LoginRepository(ILoginSqlServerOracleRepository repoServerOracle, ILoginOdbcRepository repoOdbc, ITenantsService tenantsService) : ILoginRepository
    {
        private readonly ILoginSqlServerOracleRepository _repoServerOracle = repoServerOracle;
        private readonly ILoginOdbcRepository _repoOdbc = repoOdbc;
        private readonly ITenantsService _tenantsService = tenantsService;

        /// <summary>
        /// A null Grw from the backend passes through unchanged, and the error message includes the
        /// token text itself.
        /// </summary>
        public async Task<Grw?> FindByToken(string token)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.FindByToken(token);
                }
                else
                {
                    return await _repoServerOracle.FindByToken(token);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao salvar Grw FindByToken: " + token + ". Erro: " + ex.Message);
            };
        }

        /// <summary>
        /// Unlike the void Add of the other wrappers, this Add is async and awaited, so a failure
        /// inside the backend task is caught and wrapped here. This class offers no Commit.
        /// </summary>
        public async Task Add(Grw model)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    await _repoOdbc.Add(model);
                }
                else
                {
                    await _repoServerOracle.Add(model);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao salvar Grw Add. Erro: " + ex.Message);
            };
        }
    }
}
