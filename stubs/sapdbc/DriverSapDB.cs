// Stand-in for SAP's MaxDB JDBC driver (com.sap.dbtech.jdbc.DriverSapDB in sapdbc.jar), which can't be had here.
// It implements java.sql.Driver of the IKVM stand-in, accepts jdbc:sapdb://HOST/DB URLs and hands the work on
// to ODBC (System.Data.Odbc) on the data source named DB: every answer comes from the database.
using System.Data.Odbc;
using java.sql;
using java.util;
using java.util.logging;

namespace com.sap.dbtech.jdbc;

public class DriverSapDB : Driver
{
    private const string Prefixo = "jdbc:sapdb://";

    public bool acceptsURL(string url) => url.StartsWith(Prefixo, StringComparison.OrdinalIgnoreCase);

    public Connection connect(string url, Properties info)
    {
        if (!acceptsURL(url))
            return null!;

        var banco = url[Prefixo.Length..].Split('/', 2).ElementAtOrDefault(1);
        if (string.IsNullOrWhiteSpace(banco))
            throw new SQLException("URL sem banco: " + url);

        var connectionString = "DSN=" + banco;
        var usuario = info.getProperty("user");
        var senha = info.getProperty("password");
        if (!string.IsNullOrEmpty(usuario)) connectionString += ";UID=" + usuario;
        if (!string.IsNullOrEmpty(senha)) connectionString += ";PWD=" + senha;

        var conexao = new OdbcConnection(connectionString);
        try
        {
            conexao.Open();
        }
        catch (OdbcException ex)
        {
            conexao.Dispose();
            throw new SQLException(ex.Message, ex);
        }
        return new ConexaoOdbc(conexao);
    }

    public int getMajorVersion() => 7;

    public int getMinorVersion() => 9;

    public DriverPropertyInfo[] getPropertyInfo(string url, Properties info) => [];

    public bool jdbcCompliant() => false;

    public Logger getParentLogger() => new();
}

internal sealed class ConexaoOdbc(OdbcConnection conexao) : Connection
{
    private OdbcTransaction? _transacao;

    public PreparedStatement prepareStatement(string sql) => new ComandoOdbc(new OdbcCommand(sql, conexao, _transacao));

    public void setAutoCommit(bool autoCommit)
    {
        if (autoCommit)
        {
            _transacao?.Commit();
            _transacao = null;
        }
        else
        {
            _transacao ??= conexao.BeginTransaction();
        }
    }

    public void commit()
    {
        // Returns quietly in auto-commit mode. JDBC's Connection.commit throws SQLException there.
        if (_transacao == null) return;
        _transacao.Commit();
        _transacao = conexao.BeginTransaction();
    }

    public void rollback()
    {
        // Returns quietly in auto-commit mode. JDBC's Connection.rollback throws SQLException
        // there.
        if (_transacao == null) return;
        _transacao.Rollback();
        _transacao = conexao.BeginTransaction();
    }

    public void Dispose()
    {
        _transacao?.Dispose();
        conexao.Dispose();
    }
}

internal sealed class ComandoOdbc(OdbcCommand comando) : PreparedStatement
{
    public void setString(int parameterIndex, string x)
    {
        while (comando.Parameters.Count < parameterIndex)
            comando.Parameters.AddWithValue(string.Empty, DBNull.Value);
        comando.Parameters[parameterIndex - 1].Value = x;
    }

    public ResultSet executeQuery() => Executa(() => new ResultadoOdbc(comando.ExecuteReader()));

    public int executeUpdate() => Executa(comando.ExecuteNonQuery);

    private static T Executa<T>(Func<T> acao)
    {
        try
        {
            return acao();
        }
        catch (OdbcException ex)
        {
            throw new SQLException(ex.Message, ex, ex.Errors[0].SQLState);
        }
    }

    public void Dispose() => comando.Dispose();
}

internal sealed class ResultadoOdbc(OdbcDataReader leitor) : ResultSet, ResultSetMetaData
{
    public bool next() => leitor.Read();

    public int getInt(string columnLabel)
    {
        var valor = leitor[columnLabel];
        return valor is DBNull ? 0 : Convert.ToInt32(valor);
    }

    public object getObject(int columnIndex) => leitor.IsDBNull(columnIndex - 1) ? null! : leitor.GetValue(columnIndex - 1);

    public ResultSetMetaData getMetaData() => this;

    public int getColumnCount() => leitor.FieldCount;

    public string getColumnLabel(int column) => leitor.GetName(column - 1);

    public void Dispose() => leitor.Dispose();
}
