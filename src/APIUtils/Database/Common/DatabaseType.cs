/*
 * Lists the database kinds a connection can target, with Invalid as the default.
 */
namespace APIUtils.Database.Common;

public enum DatabaseType
{
    Invalid,
    SqlServer,
    Oracle,
    Odbc,
    MaxDb
}
