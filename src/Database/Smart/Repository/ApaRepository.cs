/*
 * Routes every Apa persistence call to one of two backends, the ODBC repository or the SQL
 * Server/Oracle repository, by asking the tenants service on each call rather than once at
 * construction. Both backends receive the same arguments, and their result is returned untouched.
 * Every method wraps a backend failure in a new Exception whose message is a fixed prefix plus the
 * inner message, so callers see only System.Exception and the original exception object is not
 * attached. Add, Update and Delete only pass the entity on, and Commit is a separate call that
 * awaits the chosen backend's commit.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository
{
    public class ApaRepository(IApaSqlServerOracleRepository repoServerOracle, IApaOdbcRepository repoOdbc, ITenantsService tenantsService) : IApaRepository
    {
        private readonly IApaSqlServerOracleRepository _repoServerOracle = repoServerOracle;
        private readonly IApaOdbcRepository _repoOdbc = repoOdbc;
        private readonly ITenantsService _tenantsService = tenantsService;

        /// <summary>
        /// IsOdbc is read again in Commit, so Add and Commit reach the same backend only if the
        /// tenant answer does not change between the two calls.
        /// </summary>
        public void Add(Apa tabela)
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
                throw new Exception("Erro Apa Add: " + ex.Message);
            };
        }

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
                throw new Exception("Erro Apa Commit: " + ex.Message);
            };
        }

        public void Delete(Apa tabela)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    _repoOdbc.Delete(tabela);
                }
                else
                {
                    _repoServerOracle.Delete(tabela);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro Apa Delete: " + ex.Message);
            };
        }

        /// <summary>
        /// Returns the chosen backend's answer, and the error message repeats all three arguments
        /// so a failed lookup can be traced to its key.
        /// </summary>
        public async Task<bool> Exists(string api, string versao, string idComando)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.Exists(api, versao, idComando);
                }
                else
                {
                    return await _repoServerOracle.Exists(api, versao, idComando);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro Apa Exists {api}, {versao}, {idComando}: " + ex.Message);
            };
        }

        public void Update(Apa tabela)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    _repoOdbc.Update(tabela);
                }
                else
                {
                    _repoServerOracle.Update(tabela);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro Apa Update: " + ex.Message);
            };
        }
    }
}
