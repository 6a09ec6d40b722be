// What the library's caller hands in: the project, and a data source whose databases are SQLite
// files in one folder.
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using CMS.DataPersistence;
using CMS.Project.Abstractions;
using FastBIRe;
using Microsoft.Data.Sqlite;

namespace Example;

public class FixedProjectAccessor : IProjectAccessor
{
    public FixedProjectAccessor(string id)
    {
        Id = id;
    }

    public string Id { get; }

    public Task<ProjectContext> GetProjectAsync(bool reload)
    {
        return Task.FromResult(new ProjectContext { Info = new ProjectInfo { Id = Id } });
    }
}

public class SqliteFolderProvider : IDataSourceProvider
{
    public SqliteFolderProvider(string folder)
    {
        Folder = folder;
    }

    public string Folder { get; }

    public string Name => "SQLite";

    /// <summary>
    /// The file "{database}.db" in the folder; the empty name is a database in memory.
    /// </summary>
    public DbConnection GetDbConnection(string database)
    {
        return new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = database.Length == 0 ? ":memory:" : Path.Combine(Folder, database + ".db"),
            Pooling = false
        }.ToString());
    }

    public DatabaseCreateAdapter GetDatabaseCreateAdapter()
    {
        return new DatabaseCreateAdapter(SqlType.SQLite);
    }
}
