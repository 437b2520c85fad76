/*
 * Reads configuration values by section and key through the injected repository, falling back to a
 * caller-supplied default when no record is found. The typed readers turn their default into text,
 * pass it through the same string lookup, then trim and parse the result, so a missing record and
 * a stored value follow one parsing path. Text that cannot be parsed raises IniParseException with
 * the section, key and raw text.
 */
using APIUtils.Constants;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Exceptions;

namespace APIUtils.Settings;

public class IniService : IIniService
{
    private readonly IIniRepository _iniRepository;

    public IniService(IIniRepository iniRepositorio)
    {
        _iniRepository = iniRepositorio;
    }

    public async Task<string> FindBySectionAndKey(string section, string key, string defaultValue)
    {
        var valor = await _iniRepository.FindBySectionAndKey(section, key);

        // A null record means the key is absent, so the default is returned unchanged.
        return valor != null ? valor.IniValor : defaultValue;
    }

    public async Task<int> FindIntBySectionAndKey(string section, string key, int defaultValue)
    {
        // With default 5 and no record, "5" comes back and parses to 5; a stored " 12 " is trimmed
        // and gives 12.
        var raw = await FindBySectionAndKey(section, key, defaultValue.ToString());

        if (!int.TryParse(raw.Trim(), out var valor))
            throw new IniParseException<int>(section, key, raw);

        return valor;
    }

    public async Task<double> FindDoubleBySectionAndKey(string section, string key, double defaultValue)
    {
        // ToString and TryParse both use the current culture here, so stored text must use that
        // culture's decimal separator.
        var raw = await FindBySectionAndKey(section, key, defaultValue.ToString());

        if (!double.TryParse(raw.Trim(), out var valor))
            throw new IniParseException<double>(section, key, raw);

        return valor;
    }

    public async Task<decimal> FindDecimalBySectionAndKey(string section, string key, decimal defaultValue)
    {
        var raw = await FindBySectionAndKey(section, key, defaultValue.ToString());

        if (!decimal.TryParse(raw.Trim(), out var valor))
            throw new IniParseException<decimal>(section, key, raw);

        return valor;
    }

    public async Task<bool> FindBoolBySectionAndKey(string section, string key, bool defaultValue)
    {
        var raw = await FindBySectionAndKey(section, key, defaultValue ? BooleanChar.True : BooleanChar.False);
        // Trimming and upper-casing remove spacing and letter-case differences before the text is
        // compared with the BooleanChar constants; any other text throws instead of reading as
        // false.
        raw = raw.Trim().ToUpperInvariant();

        if (raw != BooleanChar.True && raw != BooleanChar.False)
            throw new IniParseException<string>(section, key, raw);

        return raw == BooleanChar.True;
    }
}
