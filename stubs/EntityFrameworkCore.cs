// Stand-in for Volo.Abp.EntityFrameworkCore (not served): the EF Core repository. Queries skip soft-deleted
// rows and rows of another tenant unless IDataFilter switches that off. A write saves at once, stamps
// TenantId, CreationTime and LastModificationTime, turns the delete of an ISoftDelete entity into IsDeleted,
// then hands EntityCreated/Updated/DeletedEventData to the local handlers and saves what they changed, until
// nothing changes; the write and its handlers share one transaction, so a handler's exception undoes it.
using System.Collections;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    public abstract class EfCoreRepository<TDbContext, TEntity, TKey>(IServiceProvider serviceProvider) : IRepository<TEntity, TKey>, ITransientDependency
        where TDbContext : DbContext
        where TEntity : Entity<TKey>
    {
        private TDbContext DbContext => serviceProvider.GetRequiredService<TDbContext>();
        private ICurrentTenant CurrentTenant => serviceProvider.GetRequiredService<ICurrentTenant>();
        private IDataFilter DataFilter => serviceProvider.GetRequiredService<IDataFilter>();

        public IAsyncQueryableExecuter AsyncExecuter => serviceProvider.GetRequiredService<IAsyncQueryableExecuter>();

        /// <summary>
        /// Filtering happens only here, for queries made through this repository; in ABP the
        /// soft-delete and tenant filters are EF Core global query filters on the DbContext, so
        /// they also hold for queries written directly against the context.
        /// </summary>
        private IQueryable<TEntity> Query()
        {
            IQueryable<TEntity> query = DbContext.Set<TEntity>();
            if (typeof(ISoftDelete).IsAssignableFrom(typeof(TEntity)) && DataFilter.IsEnabled<ISoftDelete>())
                query = query.Where(e => !EF.Property<bool>(e, nameof(ISoftDelete.IsDeleted)));
            if (typeof(IMultiTenant).IsAssignableFrom(typeof(TEntity)) && DataFilter.IsEnabled<IMultiTenant>())
            {
                var tenantId = CurrentTenant.Id;
                query = query.Where(e => EF.Property<Guid?>(e, nameof(IMultiTenant.TenantId)) == tenantId);
            }
            return query;
        }

        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult(Query());

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>>? predicate = null) =>
            predicate == null ? Query().ToListAsync() : Query().Where(predicate).ToListAsync();

        public Task<TEntity?> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate) => Query().FirstOrDefaultAsync(predicate);

        public async Task<TEntity> GetAsync(TKey id) =>
            await Query().FirstOrDefaultAsync(e => e.Id!.Equals(id)) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public async Task<TEntity> InsertAsync(TEntity entity)
        {
            DbContext.Add(entity);
            await SaveAsync();
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity)
        {
            DbContext.Update(entity);
            await SaveAsync();
            return entity;
        }

        public Task DeleteAsync(TEntity entity) => DeleteManyAsync([entity]);

        public async Task DeleteAsync(TKey id)
        {
            var entity = await Query().FirstOrDefaultAsync(e => e.Id!.Equals(id));
            if (entity != null) await DeleteAsync(entity);
        }

        public async Task DeleteManyAsync(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities)
            {
                // Only IsDeleted is set here; ABP's EF Core integration also stamps DeletionTime
                // and DeleterId on entities that have them.
                if (entity is ISoftDelete)
                    DbContext.Entry(entity).Property(nameof(ISoftDelete.IsDeleted)).CurrentValue = true;
                else
                    DbContext.Remove(entity);
            }
            await SaveAsync();
        }

        private async Task SaveAsync()
        {
            var db = DbContext;
            var outermost = db.Database.CurrentTransaction == null;
            await using var transaction = outermost ? await db.Database.BeginTransactionAsync() : null;
            try
            {
                List<object> events;
                do
                {
                    events = new();
                    foreach (var entry in db.ChangeTracker.Entries().Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted).ToList())
                        events.Add(Activator.CreateInstance(Stamp(entry).MakeGenericType(entry.Metadata.ClrType), entry.Entity)!);
                    await db.SaveChangesAsync();
                    var eventBus = serviceProvider.GetRequiredService<LocalEventBus>();
                    foreach (var eventData in events) await eventBus.PublishAsync(eventData);
                } while (events.Count > 0);
                if (transaction != null) await transaction.CommitAsync();
            }
            catch
            {
                if (outermost) db.ChangeTracker.Clear();
                throw;
            }
        }

        // Stamps the framework's fields and tells which entity event the change raises.
        private Type Stamp(EntityEntry entry)
        {
            void Set(string name, object? value)
            {
                if (entry.Metadata.FindProperty(name) != null) entry.Property(name).CurrentValue = value;
            }

            if (entry.State == EntityState.Added)
            {
                if (entry.Entity is IMultiTenant { TenantId: null }) Set(nameof(IMultiTenant.TenantId), CurrentTenant.Id);
                // No CreatorId or LastModifierId is written here, unlike ABP, which fills those
                // from the current user.
                Set("CreationTime", DateTime.Now);
                return typeof(EntityCreatedEventData<>);
            }
            if (entry.State == EntityState.Deleted) return typeof(EntityDeletedEventData<>);
            Set("LastModificationTime", DateTime.Now);
            var softDeleted = entry.Entity is ISoftDelete { IsDeleted: true } && entry.Property(nameof(ISoftDelete.IsDeleted)).IsModified;
            return softDeleted ? typeof(EntityDeletedEventData<>) : typeof(EntityUpdatedEventData<>);
        }

        public Type ElementType => typeof(TEntity);
        public Expression Expression => Query().Expression;
        public IQueryProvider Provider => Query().Provider;
        public IEnumerator<TEntity> GetEnumerator() => Query().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Volo.Abp.Linq
{
    /// <summary>
    /// Calls EF Core's async extensions for any queryable, so a queryable not backed by EF Core
    /// throws; ABP's executer falls back to running such a query synchronously.
    /// </summary>
    public class EfCoreAsyncQueryableExecuter : IAsyncQueryableExecuter, ISingletonDependency
    {
        public Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(queryable);
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.ToListAsync(queryable);
        public Task<bool> AnyAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.AnyAsync(queryable);
        public Task<int> CountAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.CountAsync(queryable);
    }
}
