/*
 * Single-letter codes for a session's active and closed states.
 */
namespace APIUtils.Database.Smart.Model;

public static class SessionStatus
{
    public const string Active = "A";
    public const string Closed = "E";
}
