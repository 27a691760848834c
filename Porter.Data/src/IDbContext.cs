/*
 * Declares the EF Core context members for entity entries, removal, typed sets and saving, so
 * callers can depend on an interface.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Porter.Data;

public interface IDbContext
{
   EntityEntry Entry(object entity);

   EntityEntry Remove(object entity);

   void RemoveRange(IEnumerable<object> entities);

   DbSet<TEntity> Set<TEntity>() where TEntity : class;

   Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

   int SaveChanges();
}
