/*
 * Base for models that need a JSON or flattened dictionary view of their public properties.
 * ToJsonDocument serializes the runtime type with web defaults and parses the result back.
 * ToDictionary either maps each public property name to its raw value, or walks the object graph
 * by reflection to produce dotted keys.
 */
using System.Text.Json;

namespace APIUtils.Interop;

public class BaseModel
{
    /// <summary>
    /// Web defaults write camelCase property names and read them case-insensitively.
    /// </summary>
    private readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public System.Text.Json.JsonDocument ToJsonDocument()
    {
        // Passing GetType() includes the derived class's properties, not only those declared on
        // BaseModel.
        string jsonString = JsonSerializer.Serialize(this, GetType(), JsonOptions);
        return JsonDocument.Parse(jsonString);
    }

    public Dictionary<string, object> ToDictionary(bool isComplex = true)
    {
        if (isComplex)
        {
            return ToComplexDictionary(this);
        }
        else
        {
            // Keys are bare property names, and nested objects or collections are stored as they
            // are, not expanded.
            return GetType()
                .GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .ToDictionary(
                    prop => prop.Name,
                    prop => prop.GetValue(this, null)
                );
        }
    }

    private static System.Reflection.PropertyInfo[] GetAllPublicInstanceProperties(object entity)
    {
        return entity.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
    }

    /// <summary>
    /// Example: an Order with List&lt;int&gt; Ids {5, 7}, int Total and a Customer property of a
    /// non-sealed class holding string Name yields "Order.Ids1"=5, "Order.Ids2"=7, "Order.Total"
    /// and "Customer.Name". Indexes start at 1, and Dictionary.Add throws if two paths produce the
    /// same key.
    /// </summary>
    private static Dictionary<string, object> ToComplexDictionary(object? entity, string? prefix = null)
    {
        // A null nested object or collection element adds no keys.
        if (entity == null)
            return new Dictionary<string, object>();

        string fullPropName;
        Dictionary<string, object> dict = [];
        var properties = GetAllPublicInstanceProperties(entity);
        foreach (var prop in properties)
        {
            // string is excluded here because it implements IEnumerable of char and would
            // otherwise be split into characters.
            if (prop.PropertyType != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(prop.PropertyType))
            {
                object?[]? array = ((System.Collections.IEnumerable?)prop.GetValue(entity))?.Cast<object?>().ToArray();
                if (array != null)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(prefix))
                        {
                            fullPropName = $"{prefix}.{prop.Name}{i + 1}";
                        }
                        else
                        {
                            fullPropName = $"{prop.Name}{i + 1}";
                        }

                        // Elemento simples: como uma propriedade simples de nome {prop.Name}{i + 1}
                        if (array[i] is { } elemento && !(elemento.GetType().IsClass && !elemento.GetType().IsSealed))
                        {
                            // At the top level the key starts with the runtime type name; under a
                            // prefix, the indexed name is used alone.
                            dict.Add(string.IsNullOrWhiteSpace(prefix) ? $"{prop.ReflectedType!.Name}.{fullPropName}" : fullPropName, elemento);
                            continue;
                        }

                        var elementDict = ToComplexDictionary(array[i], fullPropName);
                        foreach (var kv in elementDict)
                        {
                            dict.Add(kv.Key, kv.Value);
                        }
                    }
                }
            }
            else if (prop.PropertyType.IsClass && !prop.PropertyType.IsSealed)
            {
                // Non-sealed class properties are flattened recursively, and at the top level
                // their prefix is the property name, not the type name.
                fullPropName = string.IsNullOrWhiteSpace(prefix) ? prop.Name : $"{prefix}.{prop.Name}";
                var nestedDict = ToComplexDictionary(prop.GetValue(entity), fullPropName);
                foreach (var kv in nestedDict)
                {
                    dict.Add(kv.Key, kv.Value);
                }
            }
            else
            {
                // Simple property - just add with prefix
                string reflectedTypeName = string.IsNullOrWhiteSpace(prefix) ? prop.ReflectedType!.Name : prefix;
                // Null scalar values are stored as null entries despite the null-forgiving
                // operator.
                dict.Add($"{reflectedTypeName}.{prop.Name}", prop.GetValue(entity)!);
            }
        }
        return dict;
    }
}
