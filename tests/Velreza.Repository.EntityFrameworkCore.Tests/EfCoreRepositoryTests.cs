/*
 * Runs EfCoreRepository and EfCoreUnitOfWork against an in-memory SQLite database seeded with
 * items 1 and 2. Every context in a test is built on one open connection, so changes committed
 * through one context are seen by the next. Repository calls only stage changes. The tests then
 * commit through a unit of work on the same context and check either the stored rows or the error
 * code the result carries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Velreza.Domain;
using Velreza.Result.Errors;
using Xunit;

namespace Velreza.Repository.EntityFrameworkCore.Tests;

public sealed class EfCoreRepositoryTests : IDisposable
{
    /// <summary>
    /// The in-memory database lives only while this connection stays open, and Dispose closes it.
    /// xUnit makes a new instance for each test, so each test starts from the same two rows.
    /// </summary>
    private readonly SqliteConnection _connection = new("Data Source=:memory:");

    public EfCoreRepositoryTests()
    {
        _connection.Open();
        using var context = NewContext();
        context.Database.EnsureCreated();
        context.Items.AddRange(new Item { Id = 1, Name = "one" }, new Item { Id = 2, Name = "two" });
        context.SaveChanges();
    }

    public void Dispose() => _connection.Dispose();

    [Fact]
    public async Task GetById_ReturnsSavedEntity_AndNotFoundForMissingId()
    {
        using var context = NewContext();
        var repository = new EfCoreRepository<Item, int>(context);

        Assert.Equal("one", repository.GetById(1).Value!.Name);
        Assert.Equal("two", (await repository.GetByIdAsync(2)).Value!.Name);
        AssertError("NOT_FOUND", repository.GetById(3));
        AssertError("NOT_FOUND", await repository.GetByIdAsync(3));
    }

    [Fact]
    public async Task Add_CommittedEntitiesAreSaved_AndTrackedIdIsDuplicate()
    {
        using (var context = NewContext())
        {
            var repository = new EfCoreRepository<Item, int>(context);
            Assert.True(repository.Add(new Item { Id = 3, Name = "three" }).IsSuccess);
            Assert.True((await repository.AddAsync(new Item { Id = 4, Name = "four" })).IsSuccess);
            Assert.True((await new EfCoreUnitOfWork(context).CommitAsync()).IsSuccess);

            // Ids already committed through this context are rejected by Add itself with
            // DUPLICATE, and the check below shows these copies are never saved.
            AssertError("DUPLICATE", repository.Add(new Item { Id = 3, Name = "again" }));
            AssertError("DUPLICATE", await repository.AddAsync(new Item { Id = 4, Name = "again" }));
        }

        using var check = NewContext();
        Assert.Equal(new[] { "one", "two", "three", "four" }, check.Items.OrderBy(i => i.Id).Select(i => i.Name));
    }

    [Fact]
    public async Task Update_CommittedChangeIsSaved_AndMissingRowIsConcurrency()
    {
        using (var context = NewContext())
        {
            Assert.True(new EfCoreRepository<Item, int>(context).Update(new Item { Id = 1, Name = "changed" }).IsSuccess);
            Assert.True((await new EfCoreUnitOfWork(context).CommitAsync()).IsSuccess);
        }

        using (var context = NewContext())
        {
            Assert.Equal("changed", context.Items.Find(1)!.Name);
            var missing = new Item { Id = 3, Name = "missing" };
            // Updating an id with no row succeeds when the change is staged. The failure only
            // shows up at commit, where EF Core finds no row to change and it is reported as
            // CONCURRENCY.
            Assert.True((await new EfCoreRepository<Item, int>(context).UpdateAsync(missing)).IsSuccess);
            AssertError("CONCURRENCY", await new EfCoreUnitOfWork(context).CommitAsync());
        }
    }

    [Fact]
    public async Task Remove_CommittedEntitiesAreGone_AndMissingIdIsNotFound()
    {
        using (var context = NewContext())
        {
            var repository = new EfCoreRepository<Item, int>(context);
            // Removal is given fresh instances that only share the seeded ids; none of them were
            // loaded through this context first.
            Assert.True(repository.Remove(new Item { Id = 1, Name = "one" }).IsSuccess);
            Assert.True((await repository.RemoveAsync(new Item { Id = 2, Name = "two" })).IsSuccess);
            Assert.True((await new EfCoreUnitOfWork(context).CommitAsync()).IsSuccess);

            AssertError("NOT_FOUND", repository.Remove(new Item { Id = 1, Name = "one" }));
            AssertError("NOT_FOUND", await repository.RemoveAsync(new Item { Id = 2, Name = "two" }));
        }

        using var check = NewContext();
        Assert.Empty(check.Items);
    }

    [Fact]
    public async Task Commit_ExistingIdIsDuplicate_AndOtherFailureIsExceptionError()
    {
        using (var context = NewContext())
        {
            // Unlike the tracked case above, id 1 is not known to this new context, so Add
            // succeeds and the duplicate is caught by the database key at commit.
            Assert.True(new EfCoreRepository<Item, int>(context).Add(new Item { Id = 1, Name = "again" }).IsSuccess);
            AssertError("DUPLICATE", await new EfCoreUnitOfWork(context).CommitAsync());
        }

        using (var context = NewContext())
        {
            // A required, non-nullable Name maps to a NOT NULL column, so this row fails at commit
            // with an error that is not classified and comes back as a single ExceptionError.
            Assert.True(new EfCoreRepository<Item, int>(context).Add(new Item { Id = 3, Name = null! }).IsSuccess);
            var result = await new EfCoreUnitOfWork(context).CommitAsync();
            Assert.False(result.IsSuccess);
            Assert.IsType<ExceptionError>(Assert.Single(result.Errors));
        }
    }

    private static void AssertError(string code, Velreza.Result.Result result)
    {
        Assert.False(result.IsSuccess);
        Assert.Equal(code, Assert.Single(result.Errors).Code);
    }

    private ItemContext NewContext() => new(_connection);
}

public sealed class Item : IEntity<int>
{
    public int Id { get; set; }

    public required string Name { get; set; }
}

public sealed class ItemContext(SqliteConnection connection) : DbContext
{
    public DbSet<Item> Items => Set<Item>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.UseSqlite(connection);
}
