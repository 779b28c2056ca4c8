using System.Threading;
using System.Threading.Tasks;
using Velreza.Domain;

namespace Velreza.Repository;

/// <summary>
/// Reads and changes entities of one type asynchronously.
/// </summary>
/// <typeparam name="TEntity">The entity type.</typeparam>
/// <typeparam name="TId">The identifier type.</typeparam>
public interface IAsyncRepository<TEntity, TId>
    where TEntity : class, IEntity<TId>
{
    /// <summary>
    /// Gets the entity with the given identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="cancellationToken">The token to cancel the operation.</param>
    /// <returns>The entity, or a NOT_FOUND error.</returns>
    Task<Velreza.Result.Result<TEntity>> GetByIdAsync(TId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds an entity, to be saved on commit.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="cancellationToken">The token to cancel the operation.</param>
    /// <returns>A success, or a DUPLICATE error.</returns>
    Task<Velreza.Result.Result> AddAsync(TEntity entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks an entity as changed, to be saved on commit.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="cancellationToken">The token to cancel the operation.</param>
    /// <returns>A success, or the error that stopped the update.</returns>
    Task<Velreza.Result.Result> UpdateAsync(TEntity entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the entity with the identifier of the given one, on commit.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="cancellationToken">The token to cancel the operation.</param>
    /// <returns>A success, or a NOT_FOUND error.</returns>
    Task<Velreza.Result.Result> RemoveAsync(TEntity entity, CancellationToken cancellationToken = default);
}
