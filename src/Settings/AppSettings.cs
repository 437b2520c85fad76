/*
 * Exposes the application configuration through static helpers that all read from Root, which must
 * be assigned before any lookup. Typed getters read either a top-level key or a key inside a named
 * section. The connection list under Conexao:MultiConexao is bound again on every access, so
 * GetConexao sees the configuration as it is at call time.
 */
using APIUtils.Tenants;
using Microsoft.Extensions.Configuration;

namespace APIUtils.Settings;

public static class AppSettings
{
    /// <summary>
    /// Yields an empty list, not null, when the section is missing.
    /// </summary>
    public static List<MultiConexaoSettings> MultiConexoes =>
        Root.GetSection("Conexao").GetSection("MultiConexao").Get<List<MultiConexaoSettings>>() ?? [];

    public static IConfigurationRoot Root { private get; set; }

    public static MultiConexaoSettings GetConexao(string cnpj)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(cnpj);
        // The CNPJ is compared by exact string equality, so a value with different punctuation
        // does not match; with duplicate entries the first one wins.
        return MultiConexoes.FirstOrDefault(item => item.Cnpj == cnpj) ??
               throw new InvalidOperationException($"Não foi encontrada uma conexão para o CNPJ {cnpj}.");
    }

    public static bool GetBool(string section, string key)
    {
        ArgumentNullException.ThrowIfNull(Root);
        // A missing key reads as false, just as GetInt yields 0 for one.
        return Root.GetSection(section).GetValue<bool>(key);
    }

    public static bool GetBool(string key)
    {
        ArgumentNullException.ThrowIfNull(Root);
        return Root.GetValue<bool>(key);
    }

    public static string GetString(string section, string key)
    {
        ArgumentNullException.ThrowIfNull(Root);
        return Root.GetSection(section).GetValue<string>(key);
    }

    public static string GetString(string key)
    {
        ArgumentNullException.ThrowIfNull(Root);
        return Root.GetValue<string>(key);
    }

    public static int GetInt(string section, string key)
    {
        ArgumentNullException.ThrowIfNull(Root);
        return Root.GetSection(section).GetValue<int>(key);
    }

    public static int GetInt(string key)
    {
        ArgumentNullException.ThrowIfNull(Root);
        return Root.GetValue<int>(key);
    }

    public static string[]? GetStrings(string key)
    {
        ArgumentNullException.ThrowIfNull(Root);
        return Root.GetSection(key).Get<string[]>();
    }
}
