/*
 * Exposes three GET endpoints under api/exemplo. They return the company and CNPJ from the
 * configuration repository and one INI value, each passed through the base controller's Success to
 * build an ApiResponse.
 */
using APIUtils.Controllers;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Rest;
using APIUtils.Settings;
using Microsoft.AspNetCore.Mvc;

namespace Example.Controllers;

[ApiController]
[Route("api/exemplo")]
public class ExemploController(IHttpContextAccessor httpContextAccessor, ICfgRepository cfgRepository,
    IIniService iniService) : BaseController(httpContextAccessor)
{
    [HttpGet("empresa", Name = "GetEmpresa")]
    public async Task<ApiResponse> GetEmpresa() => Success(await cfgRepository.GetEmpresa());

    [HttpGet("ini/{secao}/{chave}", Name = "GetIni")]
    public async Task<ApiResponse> GetIni(string secao, string chave) =>
        Success(await iniService.FindBySectionAndKey(secao, chave, ""));

    /// <summary>
    /// This path lies under /api/exemplo/publico, which ExemploSetup lists in
    /// IgnoreAuthEndpointSegments.
    /// </summary>
    [HttpGet("publico/cnpj", Name = "GetCnpj")]
    public async Task<ApiResponse> GetCnpj() => Success(await cfgRepository.GetCnpj());
}
