namespace Velreza.Result.Errors;

/// <summary>
/// An error carried by a failed result.
/// </summary>
public interface IError
{
    /// <summary>
    /// Gets the message that describes the error.
    /// </summary>
    string Message { get; }

    /// <summary>
    /// Gets the code that identifies the kind of error.
    /// </summary>
    string Code { get; }

    /// <summary>
    /// Gets the severity of the error.
    /// </summary>
    ErrorSeverity Severity { get; }
}
