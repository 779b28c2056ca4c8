using System;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Velreza.Domain;
using Velreza.Repository.EntityFrameworkCore;

// The in-memory database exists only while this connection stays open, so it is opened before the
// context and kept open for the whole run.
using var connection = new SqliteConnection("Data Source=:memory:");
connection.Open();
using var context = new NotesContext(connection);
context.Database.EnsureCreated();

var notes = new EfCoreRepository<Note, int>(context);
var unitOfWork = new EfCoreUnitOfWork(context);

Show("Add note 1", notes.Add(new Note { Id = 1, Title = "First" }));
Show("Add note 2", await notes.AddAsync(new Note { Id = 2, Title = "Second" }));
Show("Commit", await unitOfWork.CommitAsync());

var found = notes.GetById(1);
Show($"Get note 1 (title '{found.Value?.Title}')", found);

// GetById(1) succeeded after the commit, so Value is set, and this is the instance the context
// already tracks.
found.Value!.Title = "First, changed";
Show("Update note 1", notes.Update(found.Value));
Show("Commit", await unitOfWork.CommitAsync());

Show("Remove note 2", await notes.RemoveAsync(new Note { Id = 2, Title = "Second" }));
Show("Commit", await unitOfWork.CommitAsync());

// Note 2 was removed and committed, so this reports a NOT_FOUND failure.
Show("Get note 2", await notes.GetByIdAsync(2));

// EF Core holds the context unusable after this one, so nothing is committed after it.
Show("Add another note 1", notes.Add(new Note { Id = 1, Title = "Copy" }));

Console.WriteLine($"Capabilities: {unitOfWork.Capabilities}");

// Results built by Result.Error carry exactly one error, so only the first one is printed.
static void Show(string job, Velreza.Result.Result result) =>
    Console.WriteLine(result.IsSuccess
        ? $"{job}: success"
        : $"{job}: failed, {result.Errors[0].Code}: {result.Errors[0].Message}");

/// <summary>
/// A note kept in the example's database.
/// </summary>
internal sealed class Note : IEntity<int>
{
    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the title of the note.
    /// </summary>
    public required string Title { get; set; }
}

/// <summary>
/// The example's context over an open SQLite connection.
/// </summary>
internal sealed class NotesContext(SqliteConnection connection) : DbContext
{
    /// <summary>
    /// Gets the notes.
    /// </summary>
    public DbSet<Note> Notes => Set<Note>();

    /// <inheritdoc />
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
        optionsBuilder.UseSqlite(connection);
}
