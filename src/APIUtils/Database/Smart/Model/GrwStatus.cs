/*
 * Single-letter status code constant for an active Grw record.
 */
namespace APIUtils.Database.Smart.Model;

public static class GrwStatus
{
    public const string Active = "A";
}
