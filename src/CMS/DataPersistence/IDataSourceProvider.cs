using System;
using System.Data.Common;
using FastBIRe;

namespace CMS.DataPersistence;

/// <summary>
/// Gives connections to the databases of one data source; the library's caller implements it.
/// </summary>
public interface IDataSourceProvider
{
    /// <summary>
    /// The provider's name, such as "SQLite".
    /// </summary>
    string Name { get; }

    DbConnection GetDbConnection(string database);

    DatabaseCreateAdapter GetDatabaseCreateAdapter();
}

public static class DataSourceProviderExtensions
{
    public static bool IsSqlite(this string name)
    {
        return string.Equals(name, "SQLite", StringComparison.OrdinalIgnoreCase);
    }
}
