/*
 * Turns the non-null public properties of a subclass into a URL query string, with camelCased
 * names and escaped values.
 */
using System;
using System.Reflection;
using System.Text;

namespace APIUtils.Rest;

public abstract class QueryStringObject {
    public string ToQueryString() {
        StringBuilder query = new();
        PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

        foreach (PropertyInfo property in properties) {
            object? value = property.GetValue(this);

            if (value is null) continue;

            if (query.Length > 0) query.Append('&');

            query.Append(Uri.EscapeDataString(ToCamelCase(property.Name)))
                 .Append('=')
                 .Append(Uri.EscapeDataString(value.ToString() ?? ""));
        }

        // The '?' is added last, so an object whose properties are all null gives an empty string;
        // Page=2, Name="a b" gives ?page=2&name=a%20b.
        if (query.Length > 0) query.Insert(0, '?');
        return query.ToString();
    }

    /// <summary>
    /// Only the first character is lowered, so URLId becomes uRLId.
    /// </summary>
    private static string ToCamelCase(string input) => string.IsNullOrEmpty(input) || char.IsLower(input[0]) ? input : char.ToLower(input[0]) + input[1..];
}
