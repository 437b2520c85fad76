using System.Text;

namespace APIUtils.Database.Common.SmartIni;

/// <remarks>
/// Classe para geração da string de conexão para os 3 tipos de banco.
/// Usa o padrão Builder (https://refactoring.guru/pt-br/design-patterns/builder) 
/// para criar a string de conexão com o tipo específico de banco.
/// </remarks>
public static class ConnectionStringBuilder
{
  /// <remarks>
  /// Construtor da string de conexão do SqlServer.
  /// </remarks>
  /// <param name="param">Dados da lida do smart.ini</param>
  /// <returns>Nova string de conexão</returns>
  public static string SqlServer(DatabaseConnectionParameters param)
  {
    // Values are appended with no quoting or escaping, so no parameter may contain ';'. A ';'
    // inside a password would end that value and start a new key.
    var sb = new StringBuilder();
    // Pool limits are fixed here and not read from the parameters. Every connection built with the
    // same parameters gets the same string, so they share one pool of at most 100 connections.
    sb.Append($"Data Source={param.Host};")
      .Append($"Initial Catalog={param.InitialCatalog};")
      .Append("Integrated Security=False;")
      .Append($"User ID={param.Username};")
      .Append($"Password={param.Password};")
      .Append("Pooling=True;")
      .Append("Min Pool Size=0;")
      .Append("Max Pool Size=100;")
      .Append("MultipleActiveResultSets=False;")
      .Append("Encrypt=False;")
      .Append("TrustServerCertificate=False;")
      .Append("ApplicationIntent=ReadWrite");
    return sb.ToString();
  }
	
  /// <remarks>
  /// Construtor da string de conexão do Oracle.
  /// </remarks>
  /// <param name="param">Dados da lida do smart.ini</param>
  /// <returns>Nova string de conexão</returns> 
  public static string Oracle(DatabaseConnectionParameters param)
  {
    // Only user, password and data source are set. Everything else takes the provider's defaults,
    // and InitialCatalog and Dsn are not used.
    var sb = new StringBuilder();
    sb.Append($"User ID={param.Username};")
      .Append($"Password={param.Password};")
      .Append($"Data source={param.Host}");
    return sb.ToString();
  }

  /// <remarks>
  /// Construtor da string de conexão do MaxDB.
  /// </remarks>
  /// <param name="param">Dados da lida do smart.ini</param>
  /// <returns>Nova string de conexão</returns>
  public static string Odbc(DatabaseConnectionParameters param)
  {
    // Server and database come from the ODBC data source named by Dsn, so Host and InitialCatalog
    // are ignored. Unlike the other two builders, this string ends with ';'.
    var sb = new StringBuilder();
    sb.Append($"DSN={param.Dsn};")
      .Append($"UID={param.Username};")
      .Append($"PWD={param.Password};");
    return sb.ToString();
  }
}
