/*
 * Commits whatever the DbContext's change tracker holds through one SaveChangesAsync call.
 * Concurrency conflicts become CONCURRENCY errors, and unique-key violations recognized by
 * EfCoreDbUpdateExceptionClassifier become DUPLICATE. Any other DbUpdateException becomes an
 * ExceptionError. Repositories built on the same context stage the changes that this class writes.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Velreza.Result;
using Velreza.Result.Errors;

namespace Velreza.Repository.EntityFrameworkCore;

/// <summary>
/// EF Core implementation of the unit of work pattern.
/// </summary>
public sealed class EfCoreUnitOfWork : IUnitOfWork, IUnitOfWorkCapabilities
{
    private DbContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="EfCoreUnitOfWork" /> class.
    /// </summary>
    /// <param name="context">The database context. Must not be null.</param>
    public EfCoreUnitOfWork(DbContext context)
    {
        _context = context;
    }

    /// <inheritdoc />
    public UnitOfWorkProfile Capabilities => UnitOfWorkProfileValue;

    /// <inheritdoc />
    public async Task<Velreza.Result.Result> CommitAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // The affected-row count returned by SaveChangesAsync is discarded; success carries no
            // value.
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            return Velreza.Result.Result.Success();
        }
        catch (DbUpdateConcurrencyException)
        {
            // Caught before DbUpdateException because it is a subtype of that exception.
            return Velreza.Result.Result.Error(
                new SimpleError("Concurrency conflict when saving changes.", "CONCURRENCY", ErrorSeverity.Error));
        }
        catch (DbUpdateException ex)
        {
            if (EfCoreDbUpdateExceptionClassifier.IsUniqueConstraintViolation(ex))
            {
                return Velreza.Result.Result.Error(
                    new SimpleError("A unique constraint was violated when saving changes.", "DUPLICATE", ErrorSeverity.Error));
            }

            // DbUpdateExceptions that are not unique violations keep their original exception
            // inside ExceptionError.
            return Velreza.Result.Result.Error(new ExceptionError(ex));
        }
    }

    /// <summary>
    /// A single static profile shared by every instance: native batching, repository change
    /// tracking and synchronous commit, but no transaction boundary.
    /// </summary>
    private static readonly UnitOfWorkProfile UnitOfWorkProfileValue =
        new(
            UnitOfWorkCommitMode.NativeBatching,
            SupportsRepositoryChangeTracking: true,
            SupportsSynchronousCommit: true,
            SupportsTransactionBoundary: false);
}
