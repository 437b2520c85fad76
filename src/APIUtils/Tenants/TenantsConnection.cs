using APIUtils.Database.Common;

namespace APIUtils.Tenants;

/// <remarks>
/// Conexão de um tenant (empresa), já descriptografada.
/// </remarks>
public class TenantsConnection
{
    public string Cnpj { get; set; } = "";
    public string ConnectionString { get; set; } = "";

    /// <remarks>
    /// Tipo de banco pelo qual os repositórios são escolhidos (Odbc quando Conexao:UsaOdbc).
    /// </remarks>
    public DatabaseType DatabaseType { get; set; }

    /// <remarks>
    /// Tipo de banco original (MAXDB → Odbc, SQLSERVER, ORACLE).
    /// </remarks>
    public DatabaseType DatabaseTypeOriginal { get; set; }
}
