/*
 * Gives the Nwa model the generic add, update, delete and commit of RepositorySmartDbContext, with
 * no extra members.
 */
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle;

public class NwaSqlServerOracleRepository(SmartDbContext db) : RepositorySmartDbContext<Nwa>(db), INwaSqlServerOracleRepository;
