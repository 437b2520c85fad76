using APIUtils.CryptoUtils;
using APIUtils.Database.Common.SmartIni;
using APIUtils.Settings;

namespace APIUtils.Database.Common;

/// <remarks>
/// Leitura e decriptação das configurações de banco.
/// </remarks>
public class DatabaseSettings
{
	/// <remarks>
	/// Seção.
	/// </remarks>
	private const string SectionConexao = "Conexao";
	/// <remarks>
	/// DBMS.
	/// </remarks>
	private const string DbmsSqlServer = "SQLSERVER";
	/// <remarks>
	/// DBMS.
	/// </remarks>
	private const string DbmsOracle = "ORACLE";
	/// <remarks>
	/// DBMS.
	/// </remarks>
	private const string DbmsMaxDb = "MAXDB";
	/// <remarks>
	/// Produção.
	/// </remarks>
	private const string AmbienteProducao = "P";
	/// <remarks>
	/// Desenvolvimento.
	/// </remarks>
	private const string AmbienteDesenvolvimento = "D";
	/// <remarks>
	/// Caminho do arquivo de configuração do Smart.
	/// </remarks>
	private const string PathSmartIni = "C:\\SMART\\SMART.INI";
	
	/// <remarks>
	/// Último valor criptografado de conexão lido do arquivo
	/// de configuração. Se o valor de conexão do arquivo mudar,
	/// será necessário descriptografar novamente.
	/// </remarks>
	private string LastEncryptedConnectionString {get;set;} = "";
	/// <remarks>
	/// Último valor criptografado de DBMS lido do arquivo
	/// de configuração. Se o valor do DBMS do arquivo mudar,
	/// será necessário descriptografar novamente.
	/// </remarks>
	private string LastEncryptedDbms {get;set;} = "";
	/// <remarks>
	/// Último DBMS descriptografado.
	/// </remarks>	
	public string Dbms {get;private set;} = "";
	/// <summary>
	/// Holds the decrypted value of LastEncryptedConnectionString. It is only valid while that
	/// encrypted text is unchanged.
	/// </summary>
	private string _connectionString = "";
	/// <remarks>
	/// Tipo de banco.
	/// </remarks>
	private DatabaseType _databaseType;
	/// <remarks>
	/// Tipo de banco (para ignorar o caminho MaxDB e usar o acesso direto).
	/// </remarks>	
	private DatabaseType _databaseTypeOriginal;
	
	private bool ForcarMaxDb;
	
  /// <summary>
  /// Tipo de banco.
  /// </summary>
  public DatabaseType DatabaseType
  {
    // Each read goes back to the settings and overwrites _databaseType, so a changed settings file
    // is seen on the next access.
    get => ReadDatabaseTypeFromEncryptedAppSettings(false);
    private set => _databaseType = value;
  }

  /// <summary>
  /// Tipo de banco (para ignorar o caminho MaxDB e usar o acesso direto).
  /// </summary>
  public DatabaseType DatabaseTypeOriginal
  {
    // Passing true makes Conexao:UsaOdbc count for nothing, so the type comes from the DBMS text
    // alone.
    get => ReadDatabaseTypeFromEncryptedAppSettings(true);
    private set => _databaseTypeOriginal = value;
  }

	/// <summary>
	/// Decriptação de texto a partir da chave pública e privada.
	/// </summary>	
	/// <param name="text"></param>
	/// <returns>Valor descriptografado.</returns>
	public string Decrypt(string text)
	{
		return Crypto.Decrypt(text);		
	}
	
	/// <summary>
	/// Leitura da string de conexão.
	/// </summary>	
	/// <returns>String de conexão.</returns>
	public string ReadDbConnection()
	{
		// Only "D" reads C:\SMART\SMART.INI. Any other value, including a missing key, takes the
		// encrypted production settings.
		if (AppSettings.GetString("Ambiente") == AmbienteDesenvolvimento)
		{
			return ReadDbConnectionFromEncryptedAppSettingsDesenvolvimento();
		}

		return ReadDbConnectionFromEncryptedAppSettingsProducao();
	}
	
	/// <summary>
	/// Leitura do tipo de banco.
	/// </summary>	
	/// <returns>Tipo de banco</returns>
	public DatabaseType ReadDatabaseTypeFromEncryptedAppSettings(bool original)
	{
		if (AppSettings.GetString("Ambiente") == AmbienteDesenvolvimento)
		{
			return ReadDatabaseTypeFromEncryptedAppSettingsDesenvolvimento(original);
		}

		return ReadDatabaseTypeFromEncryptedAppSettingsProducao(original);
	}
		
	/// <summary>
	/// Leitura do tipo de banco.
	/// </summary>	
	/// <returns>Tipo de banco</returns>
	private DatabaseType ReadDatabaseTypeFromEncryptedAppSettingsProducao(bool original)
	{
		var encryptedDatabaseType = AppSettings.GetString(SectionConexao, "DBMS");
		if (string.IsNullOrWhiteSpace(encryptedDatabaseType))
		{
			// An empty DBMS gives Invalid and leaves Dbms and LastEncryptedDbms as they were.
			return DatabaseType.Invalid;
		}

		// Decrypts only when the encrypted text differs from the last one read. The comparison
		// must come before LastEncryptedDbms is updated.
		if (LastEncryptedDbms != encryptedDatabaseType)
		{
			Dbms = Decrypt(encryptedDatabaseType).ToUpper();
		}
		
		LastEncryptedDbms = encryptedDatabaseType;
	  _databaseType = DetermineDatabaseType(Dbms, original);
		return _databaseType;
	}

	/// <summary>
	/// Leitura do banco.
	/// </summary>	
	/// <returns>String de conexão.</returns>
	private string ReadDbConnectionFromEncryptedAppSettingsProducao()
	{
		var encryptedConnectionString = AppSettings.GetString(SectionConexao, "ConnectionString");		
		if (string.IsNullOrWhiteSpace(encryptedConnectionString))
		{
			// An empty setting returns "" without touching the cached value.
			return "";
		}

		if (LastEncryptedConnectionString == encryptedConnectionString) 
		{
			return _connectionString;
		}
		
		_connectionString = Decrypt(encryptedConnectionString);
		LastEncryptedConnectionString = encryptedConnectionString;
		return _connectionString;
  }
	
	/// <summary>
	/// Determina, pelo DBMS, se o banco é odbc, sqlserver ou oracle
	/// </summary>
	/// <param name="dbms"> DBMS do banco</param>
	/// <returns>Tipo de banco</returns>
	public DatabaseType DetermineDatabaseType(string dbms, bool original)
	{
		// Matching is by substring, case-insensitive, and MAXDB is tested first. So "sqlserver
		// 2019" gives SqlServer, but any text containing MAXDB gives Odbc even if it also names
		// another DBMS.
		if (original)
		{
			if (dbms.Contains(DbmsMaxDb, StringComparison.InvariantCultureIgnoreCase))
			{
				return DatabaseType.Odbc;
			}

			if (dbms.Contains(DbmsSqlServer, StringComparison.InvariantCultureIgnoreCase))
			{
				return DatabaseType.SqlServer;
			}

			if (dbms.Contains(DbmsOracle, StringComparison.InvariantCultureIgnoreCase))
			{
				return DatabaseType.Oracle;
			}
		}
		else
		{
			// UsaOdbc true forces Odbc even when the DBMS is SQLSERVER or ORACLE.
			if (dbms.Contains(DbmsMaxDb, StringComparison.InvariantCultureIgnoreCase) ||
			    AppSettings.GetBool(SectionConexao, "UsaOdbc"))
			{
				return DatabaseType.Odbc;
			}

			if (dbms.Contains(DbmsSqlServer, StringComparison.InvariantCultureIgnoreCase))
			{
				return DatabaseType.SqlServer;
			}

			if (dbms.Contains(DbmsOracle, StringComparison.InvariantCultureIgnoreCase))
			{
				return DatabaseType.Oracle;
			}
		}

		// An empty or unrecognised DBMS ends here.
		return DatabaseType.Invalid;
	}
	
  /// <summary>
  /// Leitura do tipo de banco.
  /// </summary>	
  /// <returns>Tipo de banco</returns>
  private DatabaseType ReadDatabaseTypeFromEncryptedAppSettingsDesenvolvimento(bool original)
  {
    var smartIni = GetSmartIni();

	// When the INI gives Invalid, or its name matches none below, Dbms keeps whatever an earlier
	// read left, possibly "", and that value decides the result.
	if (smartIni.DatabaseType != DatabaseType.Invalid)
	{
		if (original)
		{
			// The INI's names map onto the production constants: ODBC to MAXDB, anything
			// containing SERVER to SQLSERVER.
			if (smartIni.Dbms.Contains("ODBC", StringComparison.InvariantCultureIgnoreCase))
			{
				Dbms = DbmsMaxDb;
			}
			else if (smartIni.Dbms.Contains("SERVER", StringComparison.InvariantCultureIgnoreCase))
			{
				Dbms = DbmsSqlServer;
			}
			else if (smartIni.Dbms.Contains("ORACLE", StringComparison.InvariantCultureIgnoreCase))
			{
				Dbms = DbmsOracle;
			}
		}
		else
		{
			if (smartIni.Dbms.Contains("ODBC", StringComparison.InvariantCultureIgnoreCase) ||
			    AppSettings.GetBool(SectionConexao, "UsaOdbc"))
			{
				Dbms = DbmsMaxDb;
			}
			else if (smartIni.Dbms.Contains("SERVER", StringComparison.InvariantCultureIgnoreCase))
			{
				Dbms = DbmsSqlServer;
			}
			else if (smartIni.Dbms.Contains("ORACLE", StringComparison.InvariantCultureIgnoreCase))
			{
				Dbms = DbmsOracle;
			}
		}
	}
	
	return DetermineDatabaseType(Dbms, original);
  }

  /// <summary>
  /// Leitura do banco.
  /// </summary>	
  /// <returns>String de conexão.</returns>
  private string ReadDbConnectionFromEncryptedAppSettingsDesenvolvimento()
  {
    SmartIni.SmartIni smartIni = GetSmartIni();
		if (smartIni.DatabaseType != DatabaseType.Invalid)
		{			
			return smartIni.GetConnectionString();			
		}
		
		return "";
  }

  /// <summary>
  /// Lendo configurações do smart.ini
  /// </summary>
  private static SmartIni.SmartIni GetSmartIni()
	{			
		// A new instance on every call, so in Desenvolvimento the INI is read again on every
		// access.
		return new SmartIni.SmartIni(PathSmartIni);
	}
}
