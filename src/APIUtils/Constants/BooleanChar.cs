/*
 * Holds the single-letter string codes that stand for true and false.
 */
namespace APIUtils.Constants;

public static class BooleanChar
{
    public const string True = "S";
    public const string False = "N";
}
