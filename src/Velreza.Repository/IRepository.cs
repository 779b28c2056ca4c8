using Velreza.Domain;

namespace Velreza.Repository;

/// <summary>
/// Reads and changes entities of one type.
/// </summary>
/// <typeparam name="TEntity">The entity type.</typeparam>
/// <typeparam name="TId">The identifier type.</typeparam>
public interface IRepository<TEntity, TId>
    where TEntity : class, IEntity<TId>
{
    /// <summary>
    /// Gets the entity with the given identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>The entity, or a NOT_FOUND error.</returns>
    Velreza.Result.Result<TEntity> GetById(TId id);

    /// <summary>
    /// Adds an entity, to be saved on commit.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <returns>A success, or a DUPLICATE error.</returns>
    Velreza.Result.Result Add(TEntity entity);

    /// <summary>
    /// Marks an entity as changed, to be saved on commit.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <returns>A success, or the error that stopped the update.</returns>
    Velreza.Result.Result Update(TEntity entity);

    /// <summary>
    /// Removes the entity with the identifier of the given one, on commit.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <returns>A success, or a NOT_FOUND error.</returns>
    Velreza.Result.Result Remove(TEntity entity);
}
