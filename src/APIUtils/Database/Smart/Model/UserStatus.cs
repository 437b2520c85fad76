/*
 * Single-letter codes marking a user as active or inactive.
 */
namespace APIUtils.Database.Smart.Model;

public static class UserStatus
{
    public const string Active = "A";
    public const string Inactive = "I";
}
