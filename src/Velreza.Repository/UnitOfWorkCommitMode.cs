namespace Velreza.Repository;

/// <summary>
/// How a unit of work commits its changes.
/// </summary>
public enum UnitOfWorkCommitMode
{
    /// <summary>
    /// The store batches all pending changes in one native save.
    /// </summary>
    NativeBatching,
}
