/*
 * Implements the synchronous and asynchronous repository contracts over a DbContext, turning
 * expected outcomes such as a missing or duplicate entity into Result values instead of
 * exceptions. Add, Update and Remove only stage changes in the context's change tracker. Nothing
 * reaches the database until the context is saved, for example by EfCoreUnitOfWork.CommitAsync
 * when it is given the same context. Tracking conflicts are recognized by
 * EfCoreChangeTrackerIdentityConflictInspector and DbUpdateExceptions by
 * EfCoreDbUpdateExceptionClassifier, and both map to the codes DUPLICATE, NOT_FOUND or
 * CONCURRENCY. UpdateAsync delegates to Update, while the other async methods call EF Core's async
 * APIs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Velreza.Domain;
using Velreza.Result;
using Velreza.Result.Errors;

namespace Velreza.Repository.EntityFrameworkCore;

/// <summary>
/// EF Core implementation of the repository pattern.
/// </summary>
/// <typeparam name="TEntity">The entity type.</typeparam>
/// <typeparam name="TId">The identifier type.</typeparam>
public sealed class EfCoreRepository<TEntity, TId> :
    IRepository<TEntity, TId>,
    IAsyncRepository<TEntity, TId>
    where TEntity : class, IEntity<TId>
{
    /// <summary>
    /// Every operation goes through Set, so all staged changes land in this context's change
    /// tracker.
    /// </summary>
    private Microsoft.EntityFrameworkCore.DbContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="EfCoreRepository{TEntity, TId}" /> class.
    /// </summary>
    /// <param name="context">The database context. Must not be null.</param>
    public EfCoreRepository(Microsoft.EntityFrameworkCore.DbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Resolved again on each access through Set&lt;TEntity&gt;() rather than cached.
    /// </summary>
    private Microsoft.EntityFrameworkCore.DbSet<TEntity> Set => _context.Set<TEntity>();

    /// <inheritdoc />
    public Velreza.Result.Result<TEntity> GetById(TId id)
    {
        ArgumentNullException.ThrowIfNull(id);
        // Find checks the change tracker before querying the database, so an entity that was added
        // but not yet saved is also returned.
        var entity = Set.Find(id);
        // A missing entity becomes a NOT_FOUND error rather than null; for example, id 42 gives
        // "Entity with id '42' not found."
        return entity is not null
            ? Velreza.Result.Result.Success(entity)
            : Velreza.Result.Result.Error<TEntity>(
                new SimpleError($"Entity with id '{id}' not found.", "NOT_FOUND", ErrorSeverity.Error));
    }

    /// <inheritdoc />
    public Velreza.Result.Result Add(TEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        try
        {
            // If another instance with the same key is already tracked, EF Core throws
            // InvalidOperationException, which the first catch turns into DUPLICATE.
            Set.Add(entity);
            return Velreza.Result.Result.Success();
        }
        catch (InvalidOperationException ex)
            when (EfCoreChangeTrackerIdentityConflictInspector.IsDuplicateKeyTrackingConflict(ex))
        {
            return Velreza.Result.Result.Error(
                new SimpleError($"Entity with id '{entity.Id}' already exists.", "DUPLICATE", ErrorSeverity.Error));
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateException ex)
            when (EfCoreDbUpdateExceptionClassifier.IsUniqueConstraintViolation(ex))
        {
            // Gives the same DUPLICATE error as a tracking conflict, so callers see one outcome
            // whether the clash is in memory or in the store.
            return Velreza.Result.Result.Error(
                new SimpleError($"Entity with id '{entity.Id}' already exists.", "DUPLICATE", ErrorSeverity.Error));
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateException ex)
        {
            // Other DbUpdateExceptions are wrapped in ExceptionError; an InvalidOperationException
            // that fails the filter propagates to the caller.
            return Velreza.Result.Result.Error(new ExceptionError(ex));
        }
    }

    /// <inheritdoc />
    public Velreza.Result.Result Update(TEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        try
        {
            Set.Update(entity);
            return Velreza.Result.Result.Success();
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
        {
            // DbUpdateConcurrencyException derives from DbUpdateException, so this clause must
            // stay ahead of the filtered clause below.
            return Velreza.Result.Result.Error(
                new SimpleError($"Entity with id '{entity.Id}' was modified or not found.", "CONCURRENCY", ErrorSeverity.Error));
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateException ex)
            when (EfCoreDbUpdateExceptionClassifier.IsLikelyMissingRowOnPersistedUpdate(ex))
        {
            // Only DbUpdateExceptions whose message matches the classifier become NOT_FOUND; every
            // other exception propagates.
            return Velreza.Result.Result.Error(
                new SimpleError($"Entity with id '{entity.Id}' not found.", "NOT_FOUND", ErrorSeverity.Error));
        }
    }

    /// <inheritdoc />
    public Velreza.Result.Result Remove(TEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        try
        {
            // Looks the entity up by Id instead of removing the argument, so the instance that is
            // removed is the one the context tracks or loads.
            var tracked = Set.Find(entity.Id);
            // With no tracked instance and no database row, nothing is marked and NOT_FOUND is
            // returned.
            if (tracked is null)
            {
                return Velreza.Result.Result.Error(
                    new SimpleError($"Entity with id '{entity.Id}' not found.", "NOT_FOUND", ErrorSeverity.Error));
            }

            Set.Remove(tracked);
            return Velreza.Result.Result.Success();
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
        {
            return Velreza.Result.Result.Error(
                new SimpleError($"Entity with id '{entity.Id}' not found or already removed.", "NOT_FOUND", ErrorSeverity.Error));
        }
    }

    /// <inheritdoc />
    public async Task<Velreza.Result.Result<TEntity>> GetByIdAsync(TId id, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(id);
        cancellationToken.ThrowIfCancellationRequested();

        // FindAsync takes the key values as an object array, here one element for a single key.
        var entity = await Set.FindAsync(new object[] { id }, cancellationToken)
            .ConfigureAwait(false);
        return entity is not null
            ? Velreza.Result.Result.Success(entity)
            : Velreza.Result.Result.Error<TEntity>(
                new SimpleError($"Entity with id '{id}' not found.", "NOT_FOUND", ErrorSeverity.Error));
    }

    /// <inheritdoc />
    public async Task<Velreza.Result.Result> AddAsync(TEntity entity, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entity);
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Awaited and mapped to results exactly as in Add.
            await Set.AddAsync(entity, cancellationToken).ConfigureAwait(false);
            return Velreza.Result.Result.Success();
        }
        catch (InvalidOperationException ex)
            when (EfCoreChangeTrackerIdentityConflictInspector.IsDuplicateKeyTrackingConflict(ex))
        {
            return Velreza.Result.Result.Error(
                new SimpleError($"Entity with id '{entity.Id}' already exists.", "DUPLICATE", ErrorSeverity.Error));
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateException ex)
            when (EfCoreDbUpdateExceptionClassifier.IsUniqueConstraintViolation(ex))
        {
            return Velreza.Result.Result.Error(
                new SimpleError($"Entity with id '{entity.Id}' already exists.", "DUPLICATE", ErrorSeverity.Error));
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateException ex)
        {
            return Velreza.Result.Result.Error(new ExceptionError(ex));
        }
    }

    /// <inheritdoc />
    public Task<Velreza.Result.Result> UpdateAsync(TEntity entity, CancellationToken cancellationToken = default)
    {
        // Only cancellation is checked here; the null check and error mapping happen in Update,
        // which runs synchronously, and its result is returned as a completed task.
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(Update(entity));
    }

    /// <inheritdoc />
    public async Task<Velreza.Result.Result> RemoveAsync(TEntity entity, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entity);
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Uses the same lookup-then-remove order as Remove, passing the token to FindAsync.
            var tracked = await Set.FindAsync(new object[] { entity.Id }, cancellationToken)
                .ConfigureAwait(false);
            if (tracked is null)
            {
                return Velreza.Result.Result.Error(
                    new SimpleError($"Entity with id '{entity.Id}' not found.", "NOT_FOUND", ErrorSeverity.Error));
            }

            Set.Remove(tracked);
            return Velreza.Result.Result.Success();
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
        {
            return Velreza.Result.Result.Error(
                new SimpleError($"Entity with id '{entity.Id}' not found or already removed.", "NOT_FOUND", ErrorSeverity.Error));
        }
    }
}
