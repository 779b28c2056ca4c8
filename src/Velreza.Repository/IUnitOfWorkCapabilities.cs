namespace Velreza.Repository;

/// <summary>
/// Tells what a unit of work supports.
/// </summary>
public interface IUnitOfWorkCapabilities
{
    /// <summary>
    /// Gets the profile of what the unit of work supports.
    /// </summary>
    UnitOfWorkProfile Capabilities { get; }
}
