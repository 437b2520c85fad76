/*
 * Runs once at host startup and applies versioned SQL script folders to every tenant database,
 * unless the "PulaMigration" setting is true. For each tenant connection it opens a DI scope,
 * points the tenant service at that connection and resolves the repositories into fields. The
 * helper methods read those fields, so StartAsync must have set them first. Folders newer than the
 * last aps version and no newer than the API's current version run in order. Each script's outcome
 * goes to apa, and each fully applied folder gets an aps row. If the flow throws, it runs the
 * 1.0.0 scripts and retries once.
 */
using APIUtils.Database.Common;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Email;
using APIUtils.Settings;
using APIUtils.Tenants;
using APIUtils.Tenants.Interface;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace APIUtils.Migrations
{
    public class MigrationApi : IHostedService
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly ILogger<MigrationApi> _logger;
        private IApsRepository _apsRepo;
        private IApaRepository _apaRepo;
        private ICntRepository _cntRepo;
        /// <summary>
        /// Supplies the API version and name, writes the error, email-failure and version logs, and
        /// receives the tenant scope through SetScope.
        /// </summary>
        private IMigrationApi _migrationApi;
        private IEmailService _emailService;
        private ITenantsService _tenantsService;

        private string _nomeApi;
        private string _versaoAtual;

        /// <summary>
        /// Filled from a throwaway scope in StartAsync. Each entry then gets its own scope.
        /// </summary>
        private List<TenantsConnection> _conexoes;

        public MigrationApi(IServiceScopeFactory scopeFactory, ILogger<MigrationApi> logger)
        {
            _scopeFactory = scopeFactory;
            _logger = logger;
            _conexoes = [];
        }
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // When true, the method returns before any scope is created or any tenant is touched.
            bool bPulaMigration = AppSettings.GetBool("PulaMigration");

            if (bPulaMigration)
                return;


            using (var scope = _scopeFactory.CreateScope())
            {
                var tenantService = scope.ServiceProvider.GetRequiredService<ITenantsService>();

                _conexoes = tenantService.GetAllConnections();
            }

            // Tenants run one after another because every per-tenant field below is overwritten on
            // each iteration.
            foreach (var conexao in _conexoes)
            {
                using (var tenantScope = _scopeFactory.CreateScope())
                {
                    _tenantsService = tenantScope.ServiceProvider.GetRequiredService<ITenantsService>();

                    // The connection is set before anything else is resolved from this tenant
                    // scope.
                    _tenantsService.SetConnection(conexao);

                    _migrationApi = tenantScope.ServiceProvider.GetRequiredService<IMigrationApi>();
                    _migrationApi.SetScope(tenantScope);

                    _versaoAtual = _migrationApi.GetVersion();
                    _nomeApi = _migrationApi.GetApi();

                    // Resolve os repositórios necessários
                    _apsRepo = tenantScope.ServiceProvider.GetRequiredService<IApsRepository>();
                    _apaRepo = tenantScope.ServiceProvider.GetRequiredService<IApaRepository>();  
                    _cntRepo = tenantScope.ServiceProvider.GetRequiredService<ICntRepository>();
                    _emailService = tenantScope.ServiceProvider.GetRequiredService<IEmailService>();

                    try
                    {
                        await ExecutarFluxo();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the first run leads to one attempt to run the 1.0.0
                        // scripts and then the flow again. A second failure is only logged with
                        // GetCnpj()'s value, and the loop moves on to the next tenant.
                        try
                        {
                            // tenta criar a tabela e reexecutar algo que não conseguiu falhar
                            await CriarTabelasLogsApi();

                            await ExecutarFluxo();
                        }
                        catch (Exception ex2)
                        {
                            _logger.LogError("Erro ao atualizar base " + _tenantsService.GetCnpj() + ": " + ex2.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tenant is skipped when aps already has a row for this API name and current version.
        /// </summary>
        private async Task ExecutarFluxo()
        {
            if (!await _apsRepo.Exists(_nomeApi, _versaoAtual))
                await PrepararComandos();
        }

        /// <summary>
        /// With no aps history the lower bound is 1.0.1. Example: last 1.2.0, current 1.4.0,
        /// folders 1.1.0, 1.3.0, 1.4.0, 1.5.0 → 1.3.0 runs, then 1.4.0.
        /// </summary>
        private async Task PrepararComandos()
        {
            // procura pela última execução (aps)
            var lastVersaoDbSyncExecutado = new Version(await _apsRepo.GetLastVersaoExecutada(_nomeApi) ?? "1.0.1");

            // Both bounds and every folder name must parse as a Version or an exception is thrown.
            // Ordering compares Versions, so 1.10.0 comes after 1.9.0.
            var versaoAtualApi = new Version(_versaoAtual);

            // pegar todas as pastas com os comandos sql de compilação
            var listPastaVersoes = Directory.GetDirectories(GetCaminhoScripts())
                                            .Select(f => new MigrationDTO
                                            {
                                                Caminho = f,
                                                Versao = Version.Parse(Path.GetFileName(f))
                                            })
                                            .Where(x => x.Versao > lastVersaoDbSyncExecutado && x.Versao <= versaoAtualApi)
                                            .OrderBy(x => x.Versao)
                                            .ToList();

            // Nothing runs when no folder falls inside the range, including when the directory has
            // no subfolders.
            if (listPastaVersoes.Count > 0)
                await ExecutarComandos(listPastaVersoes);
        }

        /// <summary>
        /// Within each folder, the .sql files run in order of their full path.
        /// </summary>
        private async Task ExecutarComandos(List<MigrationDTO> listPastaVersoes)
        {
            foreach (var pasta in listPastaVersoes)
            {
                // pegar todos os arquivos da pasta (que são os sqls)
                var listSql = Directory.GetFiles(pasta.Caminho, "*.sql")
                                    .Select(f => new MigrationDTO
                                    {
                                        Caminho = f,
                                        Versao = pasta.Versao
                                    })
                                    .OrderBy(f => f.Caminho)
                                    .ToList();

                // Set by the first failing script. It stops this folder and every later one, and
                // because no aps row is written, the folder is retried on the next startup.
                bool bParar = false;
                foreach (var file in listSql)
                {
                    // executa cada comando sql
                    var nomeComando = Path.GetFileName(file.Caminho);
                    var versaoComando = file.Versao.ToString();

                    string sql = await File.ReadAllTextAsync(file.Caminho);

                    sql = sql.Trim();

                    // Empty or whitespace-only files are skipped and get no apa entry.
                    if (string.IsNullOrWhiteSpace(sql))
                        continue;

                    // comando já executado anteriormente
                    if (await _apaRepo.Exists(_nomeApi, versaoComando, nomeComando))
                        continue;

                    // Each script is committed on its own, so earlier scripts in a failing folder
                    // stay committed. The filtered database errors and the message-matched
                    // duplicate column or table errors are swallowed, and the file then falls
                    // through to an OK apa entry.
                    try
                    {
                        await _apsRepo.ExecutarScript(sql);
                        await _apsRepo.Commit();
                    }
                    catch (SqlException sex) when (sex.Number == 2714 || sex.Number == 2705)
                    {
                    }
                    catch (OracleException oex) when (oex.Number == 955 || oex.Number == 1430)
                    {
                    }
                    catch (Exception dbEx) when (dbEx.Message.Contains("[-6001]", StringComparison.OrdinalIgnoreCase) && dbEx.Message.Contains("Duplicate column name", StringComparison.OrdinalIgnoreCase) ||
                                                 dbEx.Message.Contains("[-6000]", StringComparison.OrdinalIgnoreCase) && dbEx.Message.Contains("Duplicate table name", StringComparison.OrdinalIgnoreCase))
                    {
                    }
                    catch (Exception ex)
                    {
                        // Any other error sends an email, writes the error log, records an "Erro"
                        // row in apa and stops all further folders.
                        await SendEmail(nomeComando, versaoComando, ex.Message);

                        await _migrationApi.InserirLogErro(versaoComando, sql, ex.Message);

                        // se não der certo, não esgota o comando sql e não grava na tabela de execução, assim será executado na próxima execução
                        await InserirLogApa(versaoComando, nomeComando, "Erro", ex.Message);

                        bParar = true;
                        break;
                    }

                    // Reached only on success or on a swallowed error.
                    await InserirLogApa(versaoComando, nomeComando, "OK", "");
                }

                if (bParar)
                    break;

                // Reached only when every script in the folder ran, was skipped or had a swallowed
                // error. This aps row marks the version as done and becomes the lower bound on the
                // next startup.
                int id = await _cntRepo.GenerateNext("aps");

                // agora ja registra na aps que executou tudo dessa versão
                Aps ret = new()
                {
                    ApsId = id,
                    ApsNome = _nomeApi,
                    ApsVersao = pasta.Versao.ToString(),
                    ApsExecutado = DateTime.Now
                };

                _apsRepo.Add(ret);
                await _apsRepo.Commit();
            }
        }

        /// <summary>
        /// All work happens inside StartAsync, so there is nothing to stop.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            // nada já que é uma tarefa única, mas aqui vai o código a ser feito caso o host seja derrubado e depois religado
            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes the next "apa" id from the counter repository and commits at once, so each script
        /// outcome is stored even if a later step fails.
        /// </summary>
        private async Task InserirLogApa(string versao, string nomeComando, string status, string erro)
        {
            var id = await _cntRepo.GenerateNext("apa");

            Apa ret = new()
            {
                ApaId = id,
                ApaNome = _nomeApi,
                ApaVersao = versao,
                ApaComando = nomeComando,
                ApaExecutado = DateTime.Now,
                ApaStatus = status,
                ApaErro = erro
            };

            _apaRepo.Add(ret);
            await _apaRepo.Commit();
        }

        /// <summary>
        /// Resolves AppContext.BaseDirectory/Migrations/scripts/&lt;dbms&gt;. Odbc shares the MaxDb
        /// folder, and any other DatabaseType throws NotSupportedException, which StartAsync logs
        /// as a tenant failure.
        /// </summary>
        private string GetCaminhoScripts()
        {
            var dbms = _tenantsService.GetDbms(true);
            string pastaDbms = dbms switch
            {
                DatabaseType.SqlServer => "SqlServer",
                DatabaseType.Oracle => "Oracle",
                DatabaseType.MaxDb => "MaxDb",
                DatabaseType.Odbc => "MaxDb",
                _ => throw new NotSupportedException("DBMS não suportado.")
            };

            return Path.Combine(AppContext.BaseDirectory, "Migrations", "scripts", pastaDbms);
        }

        /// <summary>
        /// Runs only the 1.0.0 folder and returns quietly if that folder is absent. It does not
        /// read or write apa, no swallowed error types apply, and scripts get no commit of their
        /// own. On success it writes the version log and an aps row for 1.0.0.
        /// </summary>
        private async Task CriarTabelasLogsApi()
        {
            var basePath = GetCaminhoScripts();

            var pasta = Directory.GetDirectories(basePath)
                                            .Select(f => new MigrationDTO
                                            {
                                                Caminho = f,
                                                Versao = Version.Parse(Path.GetFileName(f))
                                            })
                                            .Where(x => x.Versao == new Version("1.0.0"))
                                            .OrderBy(x => x.Versao)
                                            .FirstOrDefault();

            if (pasta == null)
                return;

            // pegar todos os arquivos da pasta (que são os sqls)
            var listSql = Directory.GetFiles(pasta.Caminho, "*.sql")
                                .Select(f => new MigrationDTO
                                {
                                    Caminho = f,
                                    Versao = pasta.Versao
                                })
                                .OrderBy(f => f.Caminho)
                                .ToList();

            bool erroScript = false;
            // Stays empty when the folder holds no .sql files, in which case InserirLog receives
            // "".
            string versaoComando = "";

            foreach (var file in listSql)
            {
                // executa cada comando sql
                var nomeComando = Path.GetFileName(file.Caminho);
                versaoComando = file.Versao.ToString();

                string sql = await File.ReadAllTextAsync(file.Caminho);

                sql = sql.Trim();

                if (!string.IsNullOrWhiteSpace(sql))
                {
                    try
                    {
                        await _apsRepo.ExecutarScript(sql);
                    }
                    catch (Exception ex)
                    {
                        // deu erro 
                        await SendEmail(nomeComando, versaoComando, ex.Message);
                        await _migrationApi.InserirLogErro(versaoComando, sql, ex.Message);

                        erroScript = true;
                        break;
                    }
                }
            }

            // After any script error, neither the version log nor the aps row is written.
            if (erroScript)
                return;

            await _migrationApi.InserirLog(versaoComando);

            int id = await _cntRepo.GenerateNext("aps");

            // agora ja registra na aps que executou tudo dessa versão
            Aps ret = new()
            {
                ApsId = id,
                ApsNome = _nomeApi,
                ApsVersao = pasta.Versao.ToString(),
                ApsExecutado = DateTime.Now
            };

            _apsRepo.Add(ret);
            await _apsRepo.Commit();
        }

        /// <summary>
        /// Send failures, whether SmtpException or any other exception, are caught and passed to
        /// InserirEmailErro, so a failed email does not interrupt the migration.
        /// </summary>
        private async Task SendEmail(string nomeComando, string versaoComando, string erro)
        {
            try
            {
                var subject = "Erro DbSync - API " + _nomeApi;
                var body = $"Erro executando comando sql {nomeComando} da versão {versaoComando} ao inicializar a api {_nomeApi}:" +
                    $"{Environment.NewLine}{Environment.NewLine}{erro}{Environment.NewLine}{Environment.NewLine}Entre em contato com o suporte da Velvibex.";

                _emailService.SendEmail(subject, body);
            }
            catch (SmtpException sex)
            {
                await _migrationApi.InserirEmailErro(sex.Message);
            }
            catch (Exception ex)
            {
                await _migrationApi.InserirEmailErro(ex.Message);
            }
        }
    }

    /// <summary>
    /// Pairs a folder or file path with the Version parsed from its folder name. For a file, Versao
    /// is its folder's version.
    /// </summary>
    public class MigrationDTO
    {
        public string Caminho { get; set; } = null!;
        public Version Versao { get; set; } = null!;
    }

}
