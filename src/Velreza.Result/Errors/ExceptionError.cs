using System;

namespace Velreza.Result.Errors;

/// <summary>
/// An error that wraps an exception and takes its message.
/// </summary>
public sealed class ExceptionError : IError
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExceptionError" /> class.
    /// </summary>
    /// <param name="exception">The exception that caused the error.</param>
    public ExceptionError(Exception exception)
    {
        // Message is read from the exception on each access. Code is always EXCEPTION, so callers
        // can tell these apart from SimpleError codes.
        Exception = exception;
    }

    /// <summary>
    /// Gets the exception that caused the error.
    /// </summary>
    public Exception Exception { get; }

    /// <inheritdoc />
    public string Message => Exception.Message;

    /// <inheritdoc />
    public string Code => "EXCEPTION";

    /// <inheritdoc />
    public ErrorSeverity Severity => ErrorSeverity.Error;
}
