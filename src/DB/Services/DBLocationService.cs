/*
 * Location service offering only the inherited lookup and save; the inherited FindByIdAsync
 * satisfies ILocationService.
 */
using Shared.Data.DbContexts;
using Shared.Data.Entities;
using Shared.DB.Interfaces;
using Shared.Events.Interfaces;
using Shared.Interfaces;

namespace Shared.DB.Services;

public class DBLocationService(AppDbContext dbContext, IBaseRepository<Location> repository, IEntityEventStore entityEventStore)
    : DBBaseEntityService<Location>(dbContext, repository, entityEventStore), ILocationService;
