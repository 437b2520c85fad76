namespace APIUtils.Tenants;

/// <remarks>
/// Elemento de Conexao:MultiConexao do appsettings.json.
/// DBMS e ConnectionString são criptografados com Crypto, como Conexao:DBMS e Conexao:ConnectionString.
/// </remarks>
public class MultiConexaoSettings
{
    public string Cnpj { get; set; } = "";
    public string DBMS { get; set; } = "";
    public string ConnectionString { get; set; } = "";
}
