/*
 * Tenant contract: it loads the current tenant by CNPJ or from request headers, given either as a
 * dictionary or as an IHeaderDictionary. It then exposes that tenant's connection string,
 * connection, database type and CNPJ. GetDbms has an original flag. Connections can be listed or
 * set directly.
 */
using APIUtils.Database.Common;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace APIUtils.Tenants.Interface;

public interface ITenantsService
{
    string GetConnectionString();
    TenantsConnection GetConnection();
    DatabaseType GetDbms(bool original = false);
    string GetCnpj();
    bool IsOdbc();
    bool IsOracle();
    bool IsSqlServer();
    List<TenantsConnection> GetAllConnections();
    void SetConnection(TenantsConnection connection);
    void LoadTenantAtual(string cnpj = "");
    void LoadTenantByHeader(Dictionary<string, StringValues> headers);
    void LoadTenantByHeader(IHeaderDictionary headers);
}
