/*
 * Defines the EF Core model. ProductionRun and StockLevel are registered as roots, and related
 * entities are found through their navigations. Fixed reference rows are seeded so that
 * EnsureCreated inserts them. Code reaches those rows through the static Id constants on the
 * entity classes, and reaches the packing-material type by its code.
 */
using Microsoft.EntityFrameworkCore;
using Shared.Data.Entities;

namespace Shared.Data.DbContexts;

public class AppDbContext(DbContextOptions<AppDbContext> options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ProductionRun>();
        modelBuilder.Entity<StockLevel>();
        modelBuilder.Entity<ActivityStatus>().HasData(new ActivityStatus { Id = ActivityStatus.ActiveId });
        modelBuilder.Entity<Location>().HasData(new Location { Id = Location.ProductionId });
        modelBuilder.Entity<LotType>().HasData(new LotType { Id = LotType.HatcheryId });
        modelBuilder.Entity<ProductType>().HasData(
            new ProductType { Id = ProductType.RawEggId, Code = "raweggs" },
            new ProductType { Id = new Guid("4b1c7e0a-0d52-4f0e-9a55-1a6f3c2b8e07"), Code = "packingmaterial" });
        modelBuilder.Entity<UOM>().HasData(new UOM { Id = UOM.BaseUnitId });
        modelBuilder.Entity<ProductionRunStatus>().HasData(new ProductionRunStatus { Id = ProductionRunStatus.FinishedId });
    }
}
