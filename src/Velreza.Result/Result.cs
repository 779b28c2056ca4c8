using System;
using System.Collections.Generic;
using Velreza.Result.Errors;

namespace Velreza.Result;

/// <summary>
/// The outcome of an operation: a success, or a failure that carries its errors.
/// </summary>
public class Result
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Result" /> class.
    /// </summary>
    /// <param name="errors">The errors; none for a success.</param>
    protected Result(IReadOnlyList<IError> errors)
    {
        // IsSuccess depends only on the number of errors. An empty list means success, and any
        // error means failure. The Error factories always pass exactly one error, so their
        // failures have Errors.Count of 1.
        Errors = errors;
    }

    /// <summary>
    /// Gets a value indicating whether the operation succeeded.
    /// </summary>
    public bool IsSuccess => Errors.Count == 0;

    /// <summary>
    /// Gets the errors of a failed operation; empty on success.
    /// </summary>
    public IReadOnlyList<IError> Errors { get; }

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    /// <returns>A successful result.</returns>
    public static Result Success() => new(Array.Empty<IError>());

    /// <summary>
    /// Creates a successful result that carries a value.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    /// <param name="value">The value.</param>
    /// <returns>A successful result with the value.</returns>
    public static Result<T> Success<T>(T value) => new(value, Array.Empty<IError>());

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    /// <param name="error">The error.</param>
    /// <returns>A failed result with the error.</returns>
    public static Result Error(IError error) => new(new[] { error });

    /// <summary>
    /// Creates a failed result of a value type.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    /// <param name="error">The error.</param>
    /// <returns>A failed result with the error and no value.</returns>
    public static Result<T> Error<T>(IError error) => new(default, new[] { error });
}
