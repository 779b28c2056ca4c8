/*
 * Checks that the classifier reads a unique-constraint violation from the SQL state of a
 * PostgresException, given as the inner exception of a DbUpdateException: state 23505 counts,
 * another state does not.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Xunit;

namespace Velreza.Repository.EntityFrameworkCore.Tests;

public sealed class EfCoreDbUpdateExceptionClassifierTests
{
    [Fact]
    public void PostgresUniqueViolationIsReadFromSqlState()
    {
        Assert.True(EfCoreDbUpdateExceptionClassifier.IsUniqueConstraintViolation(PostgresFailure("23505")));
        Assert.False(EfCoreDbUpdateExceptionClassifier.IsUniqueConstraintViolation(PostgresFailure("23503")));
    }

    private static DbUpdateException PostgresFailure(string sqlState) =>
        new("Saving failed.", new PostgresException("row rejected", "ERROR", "ERROR", sqlState));
}
