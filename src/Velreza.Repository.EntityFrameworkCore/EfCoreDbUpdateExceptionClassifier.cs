/*
 * Decides whether an EF Core DbUpdateException comes from a duplicate key or from a missing row,
 * so callers can map it to a DUPLICATE or NOT_FOUND result. IsUniqueConstraintViolation walks the
 * inner-exception chain and checks each link against SQLite, PostgreSQL and SQL Server exception
 * types, matched by full type name and read through reflection. Only when no link matches does it
 * fall back to a keyword search of the message text. IsLikelyMissingRowOnPersistedUpdate uses
 * message keywords alone, and the class keeps no state.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Velreza.Repository.EntityFrameworkCore;

/// <summary>
/// Maps EF Core persistence exceptions to repository semantics for built-in providers.
/// Uses reflection for store-specific exception types so the Core package does not depend on each ADO.NET assembly.
/// </summary>
internal static class EfCoreDbUpdateExceptionClassifier
{
    /// <summary>
    /// Compared with GetType().FullName, so only an exact name matches; a subclass with a different
    /// full name is not recognized.
    /// </summary>
    private const string PostgresExceptionTypeName = "Npgsql.PostgresException";
    private const string MsSqlExceptionTypeName = "Microsoft.Data.SqlClient.SqlException";
    private const string LegacySqlExceptionTypeName = "System.Data.SqlClient.SqlException";
    private const string SqliteExceptionTypeName = "Microsoft.Data.Sqlite.SqliteException";

    public static bool IsUniqueConstraintViolation(Microsoft.EntityFrameworkCore.DbUpdateException ex)
    {
        ArgumentNullException.ThrowIfNull(ex);

        // Starts at the first inner exception rather than ex itself and follows InnerException
        // until null, so a provider exception nested at any depth is found.
        for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
        {
            if (IsSqliteUniqueConstraint(inner) ||
                IsPostgresUniqueViolation(inner) ||
                IsSqlServerUniqueViolation(inner))
            {
                return true;
            }
        }

        // Reached when no link matched a provider check, including when ex has no inner exception
        // at all.
        return MessageIndicatesUniqueViolation(ex);
    }

    public static bool IsLikelyMissingRowOnPersistedUpdate(Microsoft.EntityFrameworkCore.DbUpdateException ex)
    {
        ArgumentNullException.ThrowIfNull(ex);

        // Reads only the first inner exception's message, falling back to the outer message;
        // "FOREIGN KEY" counts only together with "failed".
        var text = ex.InnerException?.Message ?? ex.Message ?? string.Empty;
        return text.Contains("not found", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("does not exist", StringComparison.OrdinalIgnoreCase) ||
               (text.Contains("FOREIGN KEY", StringComparison.OrdinalIgnoreCase) &&
                text.Contains("failed", StringComparison.OrdinalIgnoreCase));
    }

    private static bool MessageIndicatesUniqueViolation(Microsoft.EntityFrameworkCore.DbUpdateException ex)
    {
        var text = ex.InnerException?.Message ?? ex.Message ?? string.Empty;
        // Case-insensitive substring tests, so a message such as "Violation of PRIMARY KEY
        // constraint" also counts as a unique violation.
        return text.Contains("UNIQUE", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("unique constraint", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("duplicate key", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("PRIMARY KEY constraint", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsSqliteUniqueConstraint(Exception e)
    {
        if (e.GetType().FullName != SqliteExceptionTypeName)
        {
            return false;
        }

        // SQLITE_CONSTRAINT_UNIQUE extended error code.
        if (TryGetInt32Property(e, "SqliteExtendedErrorCode") == 2067)
        {
            return true;
        }

        // Message typically reads "UNIQUE constraint failed: …".
        var message = e.Message ?? string.Empty;
        if (message.Contains("UNIQUE", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Primary SQLite error 19 (SQLITE_CONSTRAINT) with a unique hint in the message.
        return TryGetInt32Property(e, "SqliteErrorCode") == 19 &&
               message.Contains("unique", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsPostgresUniqueViolation(Exception e)
    {
        var type = e.GetType();
        if (type.FullName != PostgresExceptionTypeName)
        {
            return false;
        }

        // A missing property or a non-string value gives null and so false; the ordinal comparison
        // matches only the exact code.
        var sqlState = type.GetProperty("SqlState")?.GetValue(e) as string;
        return sqlState != null && string.Equals(sqlState, "23505", StringComparison.Ordinal);
    }

    private static bool IsSqlServerUniqueViolation(Exception e)
    {
        var type = e.GetType();
        if (type.FullName != MsSqlExceptionTypeName && type.FullName != LegacySqlExceptionTypeName)
        {
            return false;
        }

        var number = type.GetProperty("Number")?.GetValue(e);
        // Matches only a boxed int equal to 2601 or 2627; null or any other type gives false.
        return number is 2601 or 2627;
    }

    /// <summary>
    /// Returns the named public instance property as int, converts enum values with
    /// Convert.ToInt32, and returns null when the property is absent or null or has another type,
    /// for example long.
    /// </summary>
    private static int? TryGetInt32Property(object target, string propertyName)
    {
        var value = target.GetType()
            .GetProperty(
                propertyName,
                BindingFlags.Public | BindingFlags.Instance)
            ?.GetValue(target);

        if (value is int intValue)
        {
            return intValue;
        }

        if (value == null)
        {
            return null;
        }

        if (value.GetType().IsEnum)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        return null;
    }
}
