/*
 * Entity Framework Core context that exposes the session, login and user tables as Sessions,
 * Logins and Users. OnModelCreating only declares triggers on USR and GR_SES.
 */
using APIUtils.Database.Smart.Model;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Context.SqlServerOracle;

public class AuthenticationDbContext : DbContext
{
    public virtual DbSet<GrSes> Sessions { get; set; }
    public virtual DbSet<Grw> Logins { get; set; }
    public virtual DbSet<Usr> Users { get; set; }

    public AuthenticationDbContext() { }
    public AuthenticationDbContext(DbContextOptions<AuthenticationDbContext> options)
        : base(options)
    {
    }
    
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Usr>(entity =>
        {
            // Listing the triggers makes EF Core save USR rows without the SQL Server OUTPUT
            // clause, which such triggers would make fail.
            entity.ToTable("USR", tb =>
            {
                tb.HasTrigger("TG_TRAK_USR_FMS");
                tb.HasTrigger("TG_USR_STATUS");
                tb.HasTrigger("tg_usr_iu");
            });
        });
        modelBuilder.Entity<GrSes>(entity =>
        {
            entity.ToTable("GR_SES", tb =>
            {
                tb.HasTrigger("tg_Modulo_aberto");
            });
        });
    }
    
}
