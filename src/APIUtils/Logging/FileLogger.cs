/*
 * Appends timestamped text, exceptions and JSON to a single log file. Every Print method goes
 * through Append, which writes whole lines to the file under a lock. When either constructor gets
 * blank arguments, no path is kept and every write does nothing.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace APIUtils.Logging;

public class FileLogger
{
    /// <summary>
    /// Uses local time, giving for example "[2024-01-31 14:05:09]".
    /// </summary>
    public static string Timestamp => $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}]";

    /// <summary>
    /// Static, so one lock is shared by all FileLogger instances, and writes from different loggers
    /// in this process never overlap.
    /// </summary>
    private static readonly Lock _fileLock = new();
    private readonly string _filePath = "";

    public FileLogger(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return;

        _filePath = path;

        // Creates an empty file only when none exists, so earlier log content is kept.
        if (!File.Exists(path))
            File.Create(path).Close();
    }

    public FileLogger(string parentDirectory, string filename)
    {
        if (string.IsNullOrWhiteSpace(parentDirectory) || string.IsNullOrWhiteSpace(filename))
            return;

        _filePath = Path.Combine(parentDirectory, filename);
        // File.Create also empties an existing file, so unlike the single-path constructor this
        // one starts a fresh log each time.
        File.Create(_filePath).Close();
    }

    public void Print(string message)
    {
        message = Timestamp + " " + message;
        Append(message);
    }

    public void Print(Exception ex)
    {
        List<string> lines =
        [
            Timestamp + " *** EXCEPTION ***",
            "",
            ex.ToString(),
            "",
        ];
        Append(lines);
    }

    public void Print(string message, Exception ex)
    {
        List<string> lines =
        [
            Timestamp + " " + message,
            Timestamp + " *** EXCEPTION ***",
            "",
            ex.ToString(),
            "",
        ];
        Append(lines);
    }

    public void PrintJson(JsonNode jsonNode, bool pretty)
    {
        var options = new JsonSerializerOptions { WriteIndented = pretty };
        // These lines carry no timestamp; a null node is written as the text "null".
        Append(jsonNode != null ? jsonNode.ToJsonString(options) : "null");
    }

    public void PrintObject(object o, bool pretty)
    {
        var options = new JsonSerializerOptions { WriteIndented = pretty };
        Append(o != null ? JsonSerializer.Serialize(o, options) : "null");
    }

    public void PrintEmptyLine()
    {
        Append("");
    }

    public void PrintSeparator()
    {
        // Printed through Print, so the 80 '=' characters follow a timestamp.
        var sep = new string('=', 80);
        Print(sep);
    }

    private void Append(string line)
    {
        Append([line]);
    }

    private void Append(IEnumerable<string> lines)
    {
        if (string.IsNullOrEmpty(_filePath))
            return;

        lock (_fileLock)
        {
            File.AppendAllLines(_filePath, lines);
        }
    }
}
