/*
 * Settings lookup by section and key. Each method takes a default value and returns a string, int,
 * bool, double or decimal.
 */
namespace APIUtils.Settings;

public interface IIniService
{
    Task<string> FindBySectionAndKey(string section, string key, string defaultValue);
    Task<int> FindIntBySectionAndKey(string section, string key, int defaultValue);
    Task<bool> FindBoolBySectionAndKey(string section, string key, bool defaultValue);
    Task<double> FindDoubleBySectionAndKey(string section, string key, double defaultValue);
    Task<decimal> FindDecimalBySectionAndKey(string section, string key, decimal defaultValue);
}
