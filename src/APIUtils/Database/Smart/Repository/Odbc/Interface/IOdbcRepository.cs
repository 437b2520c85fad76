/*
 * Contract with a single method, GetColunasSelect, returning a string.
 */
namespace APIUtils.Database.Smart.Repository.Odbc.Interface;

public interface IOdbcRepository
{
    string GetColunasSelect();
}
