/*
 * Covers the INI file reader and writer and SmartIni, which builds a connection string from a
 * SMART.INI according to its DBMS entry. Each file is written in a new temporary folder, so no two
 * cases share a file.
 */
using APIUtils.Database.Common;
using APIUtils.Database.Common.SmartIni;
using APIUtils.Settings;
using Microsoft.Extensions.Configuration;

namespace APIUtils.Tests;

public class SmartIniTests
{
    /// <summary>
    /// Writes every pair under the SMART section, saves, and returns the path for a new reader.
    /// </summary>
    private static string NovoSmartIni(params (string Chave, string Valor)[] valores)
    {
        var caminho = Path.Combine(Directory.CreateTempSubdirectory().FullName, "SMART.INI");
        var ini = new IniFile(caminho);
        foreach (var (chave, valor) in valores) ini.Write("SMART", chave, valor);
        ini.Save();
        return caminho;
    }

    [Fact]
    public void IniFile_GravaSalvaELe()
    {
        var caminho = NovoSmartIni(("ServerName", "servidor"));
        var ini = new IniFile(caminho);
        ini.Write("GERAL", "Porta", 7210);
        ini.Write("GERAL", "Ativo", true);
        ini.Save();
        // These lines are appended after saving to check that the reader skips a line starting
        // with ';' but keeps a ';' inside a value.
        File.AppendAllLines(caminho, ["; comentário", "[OUTRA]", "Texto=a;b"]);

        var lido = new IniFile(caminho);
        Assert.Equal("servidor", lido.ReadString("SMART", "ServerName"));
        Assert.Equal(7210, lido.ReadInt("GERAL", "Porta"));
        Assert.True(lido.ReadBool("GERAL", "Ativo"));
        Assert.Equal("a;b", lido.ReadString("OUTRA", "Texto"));
        // A missing key or section reads as an empty string, 0 or false, never as an error.
        Assert.Equal("", lido.ReadString("SMART", "Falta"));
        Assert.Equal(0, lido.ReadInt("FALTA", "Porta"));
        Assert.False(lido.ReadBool("FALTA", "Ativo"));
    }

    [Fact]
    public void SmartIni_MontaAConnectionStringPeloDbms()
    {
        // SmartIni runs here with an empty AppSettings.Root.
        AppSettings.Root = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>()).Build();
        (string, string)[] login = [("ServerName", "srv"), ("DataBase", "SMART"), ("LogId", "usr"), ("LogPass", "pwd"), ("Dsn", "smart")];

        // The DBMS entry selects the type: "MSS Microsoft SQL Server" gives SqlServer, "O10
        // Oracle10g" gives Oracle, "ODBC" gives Odbc, and "XYZ" gives Invalid.
        var sqlServer = new SmartIni(NovoSmartIni([("DBMS", "MSS Microsoft SQL Server"), .. login]));
        Assert.Equal(DatabaseType.SqlServer, sqlServer.DatabaseType);
        // StartsWith is used because the SQL Server string continues past these fields.
        Assert.StartsWith("Data Source=srv;Initial Catalog=SMART;Integrated Security=False;User ID=usr;Password=pwd;",
            sqlServer.GetConnectionString());

        var caminhoOracle = NovoSmartIni([("DBMS", "O10 Oracle10g"), .. login]);
        var oracle = new SmartIni(caminhoOracle);
        Assert.Equal(DatabaseType.Oracle, oracle.DatabaseType);
        Assert.Equal("User ID=usr;Password=pwd;Data source=srv", oracle.GetConnectionString());

        var odbc = new SmartIni(NovoSmartIni([("DBMS", "ODBC"), .. login]));
        Assert.Equal(DatabaseType.Odbc, odbc.DatabaseType);
        Assert.Equal("DSN=smart;UID=usr;PWD=pwd;", odbc.GetConnectionString());

        var invalido = new SmartIni(NovoSmartIni([("DBMS", "XYZ")]));
        Assert.Equal(DatabaseType.Invalid, invalido.DatabaseType);
        // An invalid DBMS yields a null connection string rather than an exception.
        Assert.Null(invalido.GetConnectionString());
        // Cada instância guarda o caminho do seu arquivo
        Assert.Equal(caminhoOracle, oracle.FilePath);
    }
}
