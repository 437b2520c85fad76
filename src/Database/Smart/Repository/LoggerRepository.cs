/*
 * Builds log records for a request/response exchange: two NWA rows hold the bodies and one Lwl row
 * links them. InsertNwaLwl takes ids from the counter repository, stores and commits both NWA
 * rows, then returns an unsaved Lwl. The caller persists that Lwl through Add and Commit, which
 * forward to the Lwl repository.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;

namespace APIUtils.Database.Smart.Repository
{
    /// <summary>
    /// Repositório que concentra as inserções de logs (NWA, LWL)
    /// </summary>
    public class LoggerRepository(
        ILwlRepository lwlRepo, 
        ICntRepository cntRepo,
        INwaRepository nwaRepo) : ILoggerRepository
    {
        private readonly ILwlRepository _lwlRepo = lwlRepo;
        private readonly ICntRepository _cntRepo = cntRepo;
        private readonly INwaRepository _nwaRepo = nwaRepo;
        
        public void Add(Lwl tabela)
        {
            _lwlRepo.Add(tabela);
        }

        public async Task Commit()
        {
            await _lwlRepo.Commit();
        }

        public async Task<Lwl?> InsertNwaLwl(
            string url, string method, string requestBody, string responseBody, string? apiName = null, string? login = null)
        {
            try
            {
                // A separate GenerateNext call is made for each row so that the request and the
                // response get their own ids.
                int idNwaRequest = await _cntRepo.GenerateNext("NWA", 0);

                Nwa nwaEnvio = new()
                {
                    NwaId = idNwaRequest,
                    NwaDescricao = "REQUEST",
                    NwaXml = requestBody,
                };

                int idNwaResponse = await _cntRepo.GenerateNext("NWA", 0);

                Nwa nwaRetorno = new()
                {
                    NwaId = idNwaResponse,
                    NwaDescricao = "RESPONSE",
                    NwaXml = responseBody,
                };

                _nwaRepo.Add(nwaEnvio);
                _nwaRepo.Add(nwaRetorno);

                // The NWA rows are committed here, before the Lwl id is requested, so if a later
                // step throws, these two rows stay saved without a matching Lwl.
                await _nwaRepo.Commit();

                // LWL Logger
                int idLwl = await _cntRepo.GenerateNext("LWL", 0);

                var lwl = new Lwl
                {
                    LwlId = idLwl,
                    LwlNwaIdEnvio = nwaEnvio.NwaId,
                    LwlNwaIdRetorno = nwaRetorno.NwaId,
                    LwlDthr = DateTime.Now,
                    LwlUrl = url,
                    LwlMethod = method,
                    LwlGrSesId = 0,
                    LwlUsrLogin = login ?? "ALNORA",
                    LwlB2bPadrao = apiName,
                };

                // The ?? above only covers null, while this line also replaces an empty login; for
                // example, a login of "" becomes the same fixed default.
                if (string.IsNullOrEmpty(lwl.LwlUsrLogin)) lwl.LwlUsrLogin = "ALNORA";

                // The Lwl is returned without Add or Commit, so nothing saves it until the caller
                // does.
                return lwl;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao inserir Lwl InsertNwaLwl: " + method + ". Erro: " + ex.Message);
            };
        }
    }
}
