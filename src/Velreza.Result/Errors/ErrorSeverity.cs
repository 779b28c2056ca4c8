namespace Velreza.Result.Errors;

/// <summary>
/// The severity of an error.
/// </summary>
public enum ErrorSeverity
{
    /// <summary>
    /// The operation failed.
    /// </summary>
    Error,
}
