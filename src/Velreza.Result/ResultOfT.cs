using System.Collections.Generic;
using Velreza.Result.Errors;

namespace Velreza.Result;

/// <summary>
/// The outcome of an operation that yields a value on success.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
public sealed class Result<T> : Result
{
    /// <summary>
    /// This constructor is internal, so outside code builds results only through the Result
    /// factories. A failure holds default(T) as its value.
    /// </summary>
    internal Result(T? value, IReadOnlyList<IError> errors)
        : base(errors)
    {
        Value = value;
    }

    /// <summary>
    /// Gets the value of a successful operation; default on failure.
    /// </summary>
    public T? Value { get; }
}
