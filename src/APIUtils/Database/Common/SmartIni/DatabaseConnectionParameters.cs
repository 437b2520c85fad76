/*
 * Mutable holder of host, username, password, initial catalog and DSN, seeded from primary
 * constructor arguments; Dsn may be omitted.
 */
namespace APIUtils.Database.Common.SmartIni;

public class DatabaseConnectionParameters(
    string host,
    string username,
    string password,
    string initialCatalog,
    string dsn = "")
{
    public string Host { get; set; } = host;
    public string Username { get; set; } = username;
    public string Password { get; set; } = password;
    public string InitialCatalog { get; set; } = initialCatalog;
    public string Dsn { get; set; } = dsn;
}
