/*
 * Adds no members to IIniRepository; it only gives the ODBC side a distinct type.
 */
using APIUtils.Database.Smart.Repository.Interface;

namespace APIUtils.Database.Smart.Repository.Odbc.Interface;

public interface IIniOdbcRepository : IIniRepository
{
}
