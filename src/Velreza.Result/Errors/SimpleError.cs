namespace Velreza.Result.Errors;

/// <summary>
/// An error made of a message, a code and a severity.
/// </summary>
public sealed class SimpleError : IError
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SimpleError" /> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="code">The code that identifies the kind of error.</param>
    /// <param name="severity">The severity of the error.</param>
    public SimpleError(string message, string code, ErrorSeverity severity)
    {
        // All three values are fixed at construction. Nothing checks them, so a null or empty
        // message or code is kept exactly as given.
        Message = message;
        Code = code;
        Severity = severity;
    }

    /// <inheritdoc />
    public string Message { get; }

    /// <inheritdoc />
    public string Code { get; }

    /// <inheritdoc />
    public ErrorSeverity Severity { get; }
}
