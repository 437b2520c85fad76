// Stand-in for IKVM's java.util.Properties and java.util.logging.Logger: only what APIUtils calls.
namespace java.util
{
    public class Properties
    {
        /// <summary>
        /// Unsynchronized, unlike java.util.Properties, whose Hashtable methods are synchronized.
        /// </summary>
        private readonly Dictionary<string, string> _values = [];

        public object? setProperty(string key, string value)
        {
            _values.TryGetValue(key, out var previous);
            _values[key] = value;
            return previous;
        }

        public string? getProperty(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }
}

namespace java.util.logging
{
    public class Logger;
}
