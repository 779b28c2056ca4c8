namespace Velreza.Domain;

/// <summary>
/// An entity identified by a key.
/// </summary>
/// <typeparam name="TId">The identifier type.</typeparam>
public interface IEntity<TId>
{
    /// <summary>
    /// Gets the identifier of the entity.
    /// </summary>
    TId Id { get; }
}
