/*
 * Loads database connection settings from the SMART section of an INI file, picks a database type
 * from the DBMS value or an application setting that forces ODBC, and builds the matching
 * connection string through ConnectionStringBuilder. The constructor reads everything once, and
 * GetConnectionString only uses the stored values.
 */
using APIUtils.Settings;

namespace APIUtils.Database.Common.SmartIni;

public class SmartIni
{
    private const string SectionIniFile = "SMART";
    /// <summary>
    /// Section of the application settings, not of the INI file, where the UsaOdbc flag is read.
    /// </summary>
    private const string SectionIniAppSettings = "Conexao";

    /**
     * Você não deve construir conexões de banco de dados diretamente a partir desta classe
     * Você deve usar o serviço ITenantsService que irá determinar as conexões de banco de dados disponíveis
    */
    
    public SmartIni(string filePath)
    {
        FilePath = filePath;

        // With no file, every string property stays empty and DatabaseType keeps its default
        // value, since neither reading nor classification runs.
        if (!File.Exists(filePath))
        {
            return;
        }

        var iniService = new IniFile(FilePath);
        
        Dbms = iniService.ReadString(SectionIniFile, "DBMS");
        Host = iniService.ReadString(SectionIniFile, "ServerName");
        InitialCatalog = iniService.ReadString(SectionIniFile, "DataBase");
        User = iniService.ReadString(SectionIniFile, "LogId");
        Password = iniService.ReadString(SectionIniFile, "LogPass");
        Dsn = iniService.ReadString(SectionIniFile, "Dsn");
        
        // Must run after Dbms is read, because the type is derived from it.
        DefineDataBaseType();
    }

    public string FilePath { get; private set; }
    public DatabaseType DatabaseType { get; private set; }
    public string Dbms { get; private set; } = "";
    public string Host { get; private set; } = "";
    public string InitialCatalog { get; private set; } = "";
    public string User { get; private set; } = "";
    public string Password { get; private set; } = "";
    public string Dsn { get; private set; } = "";

    private void DefineDataBaseType() =>
        DatabaseType = DetermineDatabaseType(Dbms);

    public string GetConnectionString() {
        if (DatabaseType == DatabaseType.SqlServer)
            return GetSqlServerConnectionString();
        if (DatabaseType == DatabaseType.Oracle)
            return GetOracleConnectionString();
        if (DatabaseType == DatabaseType.Odbc) 
            return GetOdbcConnectionString();
        // Reached for any other DatabaseType value, including Invalid.
        return null;
    }

    private static DatabaseType DetermineDatabaseType(string dbms) {
        // The ODBC test comes first, so a true UsaOdbc setting wins over any DBMS text; for
        // example, "mssql" gives SqlServer only when UsaOdbc is false. The Contains checks ignore
        // case, and text matching none of them gives Invalid.
        if (dbms.Contains("ODBC", StringComparison.InvariantCultureIgnoreCase) ||
            AppSettings.GetBool(SectionIniAppSettings, "UsaOdbc"))
            return DatabaseType.Odbc;
        if (dbms.Contains("MSS", StringComparison.InvariantCultureIgnoreCase))
            return DatabaseType.SqlServer;
        if (dbms.Contains("ORACLE", StringComparison.InvariantCultureIgnoreCase))
            return DatabaseType.Oracle;
        return DatabaseType.Invalid;
    }

    private string GetSqlServerConnectionString()
    {
        var parameters = new DatabaseConnectionParameters(Host, User, Password, InitialCatalog);
        return ConnectionStringBuilder.SqlServer(parameters);
    }

    private string GetOracleConnectionString()
    {
        var parameters = new DatabaseConnectionParameters(Host, User, Password, InitialCatalog);
        return ConnectionStringBuilder.Oracle(parameters);
    }

    private string GetOdbcConnectionString()
    {
        // Only the ODBC variant passes Dsn to the parameters.
        var parameters = new DatabaseConnectionParameters(Host, User, Password, InitialCatalog, Dsn);
        return ConnectionStringBuilder.Odbc(parameters);
    }
}
