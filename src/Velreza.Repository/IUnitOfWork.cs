using System.Threading;
using System.Threading.Tasks;

namespace Velreza.Repository;

/// <summary>
/// Saves the changes made through repositories as one unit.
/// </summary>
public interface IUnitOfWork
{
    /// <summary>
    /// Saves all pending changes.
    /// </summary>
    /// <param name="cancellationToken">The token to cancel the operation.</param>
    /// <returns>A success, or a DUPLICATE, CONCURRENCY or other error.</returns>
    Task<Velreza.Result.Result> CommitAsync(CancellationToken cancellationToken = default);
}
