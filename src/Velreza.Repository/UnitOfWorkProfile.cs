namespace Velreza.Repository;

/// <summary>
/// What a unit of work supports.
/// </summary>
/// <param name="CommitMode">How the unit of work commits its changes.</param>
/// <param name="SupportsRepositoryChangeTracking">Whether repositories track changes for the commit.</param>
/// <param name="SupportsSynchronousCommit">Whether the store can commit synchronously.</param>
/// <param name="SupportsTransactionBoundary">Whether the unit of work opens an explicit transaction boundary.</param>
public sealed record UnitOfWorkProfile(
    UnitOfWorkCommitMode CommitMode,
    bool SupportsRepositoryChangeTracking,
    bool SupportsSynchronousCommit,
    bool SupportsTransactionBoundary);
