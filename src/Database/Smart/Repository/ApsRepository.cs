/*
 * Dispatches Aps reads, writes and script execution to either the ODBC or the SQL Server/Oracle
 * repository, choosing with the tenants service's IsOdbc on each call. Add, Update and Delete are
 * synchronous hand-offs of the entity, and the work they stage is persisted by a later awaited
 * Commit on the same backend. Failures in every method except ExecutarScript are rethrown as a
 * plain Exception prefixed with the class and method name, keeping only the inner message.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Tenants.Interface;

namespace APIUtils.Database.Smart.Repository
{
    public class ApsRepository(IApsSqlServerOracleRepository repoServerOracle, IApsOdbcRepository repoOdbc, ITenantsService tenantsService) : IApsRepository
    {
        private readonly IApsSqlServerOracleRepository _repoServerOracle = repoServerOracle;
        private readonly IApsOdbcRepository _repoOdbc = repoOdbc;
        private readonly ITenantsService _tenantsService = tenantsService;

        public void Add(Aps tabela)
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
                throw new Exception("Erro Aps Add: " + ex.Message);
            };
        }

        /// <summary>
        /// The commit is awaited so that a failure is caught here and wrapped; without the await,
        /// the exception would stay inside the returned task and escape this try block.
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
                throw new Exception("Erro Aps Commit: " + ex.Message);
            };
        }

        public void Delete(Aps tabela)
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
                throw new Exception("Erro Aps Delete: " + ex.Message);
            };
        }

        /// <summary>
        /// Unlike the other methods, this one has no try/catch, so any exception from the backend
        /// reaches the caller with its original type and stack. The sql text is passed through
        /// unchanged.
        /// </summary>
        public async Task ExecutarScript(string sql)
        {
            if (_tenantsService.IsOdbc())
            {
                await _repoOdbc.ExecutarScript(sql);
            }
            else
            {
                await _repoServerOracle.ExecutarScript(sql);
            }
        }

        /// <summary>
        /// Checks by API name and version only, without the command argument used by the Apa
        /// counterpart, and the error message echoes both values.
        /// </summary>
        public async Task<bool> Exists(string api, string versao)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.Exists(api, versao);
                }
                else
                {
                    return await _repoServerOracle.Exists(api, versao);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro Aps Exists {api}, {versao}: " + ex.Message);
            };
        }

        /// <summary>
        /// The result is nullable and forwarded as is, so a null from the backend reaches the
        /// caller without being turned into an error or a default string.
        /// </summary>
        public async Task<string?> GetLastVersaoExecutada(string api)
        {
            try
            {
                if (_tenantsService.IsOdbc())
                {
                    return await _repoOdbc.GetLastVersaoExecutada(api);
                }
                else
                {
                    return await _repoServerOracle.GetLastVersaoExecutada(api);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro Aps GetLastVersaoExecutada: " + ex.Message);
            };
        }

        public void Update(Aps tabela)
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
                throw new Exception("Erro Aps Update: " + ex.Message);
            };
        }
    }
}
