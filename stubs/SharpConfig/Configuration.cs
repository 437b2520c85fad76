// Stand-in for the SharpConfig package (not served by the NuGet registry here):
// only what APIUtils' IniFile calls, reading and writing plain INI files
// ([SECTION] headers, key=value lines, comment lines starting with ';' or '#').
using System.Globalization;

namespace SharpConfig;

public class Configuration
{
    private readonly List<Section> _sections = [];

    /// <summary>When true, ';' and '#' after a value are part of the value.</summary>
    public static bool IgnoreInlineComments { get; set; }

    public Section this[string name]
    {
        get
        {
            var section = _sections.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            if (section == null)
            {
                section = new Section(name);
                _sections.Add(section);
            }
            return section;
        }
    }

    public static Configuration LoadFromFile(string filename)
    {
        var config = new Configuration();
        Section? section = null;
        foreach (var rawLine in File.ReadAllLines(filename))
        {
            var line = rawLine.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                continue;

            if (line[0] == '[' && line.EndsWith(']'))
            {
                section = config[line[1..^1].Trim()];
                continue;
            }

            var equals = line.IndexOf('=');
            if (equals < 0)
                continue;

            var value = line[(equals + 1)..];
            if (!IgnoreInlineComments)
            {
                var comment = value.IndexOfAny([';', '#']);
                if (comment >= 0) value = value[..comment];
            }

            section ??= config[""];
            section[line[..equals].Trim()].StringValue = value.Trim();
        }
        return config;
    }

    public void SaveToFile(string filename)
    {
        var lines = new List<string>();
        foreach (var section in _sections.Where(s => s.Settings.Count > 0))
        {
            if (section.Name.Length > 0) lines.Add($"[{section.Name}]");
            lines.AddRange(section.Settings.Select(s => $"{s.Name}={s.StringValue}"));
            lines.Add("");
        }
        File.WriteAllLines(filename, lines);
    }
}

public class Section(string name)
{
    public string Name { get; } = name;
    internal List<Setting> Settings { get; } = [];

    public Setting this[string name]
    {
        get
        {
            var setting = Settings.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            if (setting == null)
            {
                setting = new Setting(name);
                Settings.Add(setting);
            }
            return setting;
        }
    }
}

public class Setting(string name)
{
    public string Name { get; } = name;
    public string StringValue { get; set; } = "";

    /// <summary>
    /// Text that is not an integer gives 0 in this stub, unlike SharpConfig, which throws a cast
    /// exception.
    /// </summary>
    public int IntValue => int.TryParse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

    /// <summary>
    /// Any other text gives false here, whereas SharpConfig throws on a value it cannot read as a
    /// boolean.
    /// </summary>
    public bool BoolValue => StringValue.Trim().ToLowerInvariant() is "true" or "yes" or "on" or "1";

    public void SetValue(object value)
    {
        StringValue = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
    }
}
