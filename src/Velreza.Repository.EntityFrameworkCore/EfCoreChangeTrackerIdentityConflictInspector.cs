using System;

namespace Velreza.Repository.EntityFrameworkCore;

/// <summary>
/// Identifies change-tracker conflicts raised when an entity with the same key is already tracked by the context.
/// Add callers map detection to a uniform duplicate outcome.
/// </summary>
internal static class EfCoreChangeTrackerIdentityConflictInspector
{
    /// <summary>
    /// The tracker conflict has no dedicated exception type, so detection relies on message text. A
    /// false result lets the caller's exception filter pass the exception on.
    /// </summary>
    public static bool IsDuplicateKeyTrackingConflict(InvalidOperationException ex)
    {
        ArgumentNullException.ThrowIfNull(ex);

        var message = ex.Message ?? string.Empty;
        // && binds tighter than ||, so the fallback needs both "same key value" and "tracked".
        return message.Contains(
                "another instance with the same key value",
                StringComparison.OrdinalIgnoreCase)
            || message.Contains("same key value", StringComparison.OrdinalIgnoreCase)
                && message.Contains("tracked", StringComparison.OrdinalIgnoreCase);
    }
}
