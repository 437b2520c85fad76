/*
 * Adds no members to ILoginRepository; it only gives the SQL Server/Oracle side a distinct type.
 */
using APIUtils.Database.Smart.Repository.Interface;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;

public interface ILoginSqlServerOracleRepository : ILoginRepository
{
}
