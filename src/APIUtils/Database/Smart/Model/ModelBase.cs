/*
 * Supplies Truncate, which the entity setters use to cut strings to column width.
 */
namespace APIUtils.Database.Smart.Model;

public class ModelBase
{
  public string? Truncate(string? value, int maxLength)
  {
    if (value == null || value.Length <= maxLength)
    {
      return value;
    }

    return value.Substring(0, maxLength);
  }
}
