/*
 * Reads and adds Grw login records in AuthenticationDbContext, turning DbUpdateException into
 * DatabaseException.
 */
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.SqlServerOracle.Interface;
using APIUtils.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Repository.SqlServerOracle;

public class LoginSqlServerOracleRepository(AuthenticationDbContext db) : ILoginSqlServerOracleRepository
{
    public async Task<Grw?> FindByToken(string token)
    {
        try
        {
            // The token is compared with GrwGuid. The first match is returned, or null if no row
            // has it.
            var result = await db.Logins.Where(x => x.GrwGuid == token).ToListAsync();
            return result.FirstOrDefault();
        }
        catch (DbUpdateException ex)
        {
            throw new DatabaseException(ex);
        }
    }

    public async Task Add(Grw model)
    {
        try
        {
            db.Logins.Add(model);
            // SaveChangesAsync writes the added Grw at once, so unlike RepositorySmartDbContext no
            // separate commit is needed.
            await db.SaveChangesAsync();
        }
        catch (DbUpdateException ex)
        {
            throw new DatabaseException(ex);
        }
    }
}
