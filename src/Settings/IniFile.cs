/*
 * Wraps an INI file for typed reads and writes, loading it once on construction and writing it
 * back only when Save is called. A missing file starts an empty configuration that Save writes to
 * the same path.
 */
using SharpConfig;

namespace APIUtils.Settings;

public class IniFile(string path)
{
    private Configuration? config = Load(path);

    private static Configuration? Load(string path)
    {
        // This flag is static, so it affects every configuration loaded in the process, not just
        // this file.
        Configuration.IgnoreInlineComments = true;
        if (File.Exists(path)) return Configuration.LoadFromFile(path);

        return new Configuration();
    }

    public void Save()
    {
        config.SaveToFile(path);
    }

    public void Write(string section, string key, object value)
    {
        config ??= new Configuration();
        config[section][key].SetValue(value);
    }

    private Setting Read(string section, string key)
    {
        config ??= new Configuration();
        return config[section][key];
    }

    public string ReadString(string section, string key)
    {
        var setting = Read(section, key);
        return setting.StringValue;
    }

    public int ReadInt(string section, string key)
    {
        var setting = Read(section, key);
        return setting.IntValue;
    }

    public bool ReadBool(string section, string key)
    {
        var setting = Read(section, key);
        return setting.BoolValue;
    }
}
