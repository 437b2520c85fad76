/*
 * Entity Framework Core context for configuration and trace tables, including Inis, Lwls and Nwas.
 * Only LWL gets extra model setup.
 */
using APIUtils.Database.Smart.Model;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Context.SqlServerOracle;

public class SmartDbContext : DbContext
{
    public virtual DbSet<Cfg> Cfgs { get; set; }
    public virtual DbSet<Ini> Inis { get; set; }
    public virtual DbSet<Cnt> Cnts { get; set; }
    public virtual DbSet<Lwl> Lwls { get; set; }
    public virtual DbSet<Nwa> Nwas { get; set; }
    public virtual DbSet<Aps> Apss { get; set; }
    public virtual DbSet<Apa> Apas { get; set; }

    public SmartDbContext() { }
    public SmartDbContext(DbContextOptions<SmartDbContext> options)
        : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Lwl>(entity =>
        {
            // Both triggers are declared so that EF Core inserts LWL rows without the SQL Server
            // OUTPUT clause, which a table with triggers rejects.
            entity.ToTable("LWL", tb =>
            {
              tb.HasTrigger("TG_LWL_ATUALIZA_FLE");
              tb.HasTrigger("TG_LWL_ATUALIZA_FLE_DEV");
            });
        });
    }
}
