// Stand-in for the FastBIRe library, which is not served here: SQLite only, written from the
// calls of CMS.Unit.DataConfig.Abstractions. Runs statements on one database connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseSchemaReader;
using Microsoft.Data.Sqlite;

namespace FastBIRe;

public enum SqlType
{
    SQLite
}

public class MigrationService : IDisposable
{
    public MigrationService(DbConnection connection)
    {
        Connection = connection;
        SqlType = connection is SqliteConnection
            ? SqlType.SQLite
            : throw new NotSupportedException(connection.GetType().FullName);
    }

    public DbConnection Connection { get; }
    public SqlType SqlType { get; }

    /// <summary>
    /// Told each statement before it runs.
    /// </summary>
    public Action<string> Logger { get; set; }

    /// <summary>
    /// Seconds; zero waits without limit.
    /// </summary>
    public int CommandTimeout { get; set; } = 30;

    /// <summary>
    /// With EffectTrigger, a migration to a source table definition adds the trigger that keeps
    /// the destination filled from the source.
    /// </summary>
    public bool EffectMode { get; set; }

    public bool EffectTrigger { get; set; }

    public string Database => Connection.Database;

    public DatabaseReader Reader => new DatabaseReader(Connection);

    public MergeHelper GetMergeHelper()
    {
        return new MergeHelper(SqlType);
    }

    /// <summary>
    /// The stand-in's SQL names source columns without a table alias, so the aliases are not used.
    /// </summary>
    public SourceTableColumnBuilder GetColumnBuilder(string sourceAlias, string destAlias)
    {
        return new SourceTableColumnBuilder(GetMergeHelper());
    }

    /// <summary>
    /// A SQLite database file is made when it is first opened: there is nothing to create.
    /// </summary>
    public Task EnsureDatabaseCreatedAsync(string database)
    {
        return Task.CompletedTask;
    }

    public Task<int> ExecuteNonQueryAsync(string sql)
    {
        Logger?.Invoke(sql);
        return Connection.ExecuteNonQueryAsync(sql, CommandTimeout);
    }

    public async Task<int> ExecuteNonQueryAsync(IEnumerable<string> sqls)
    {
        var res = 0;
        foreach (var sql in sqls)
        {
            res += await ExecuteNonQueryAsync(sql);
        }

        return res;
    }

    /// <summary>
    /// Makes the index over the table's group columns anew.
    /// </summary>
    public async Task<int> SyncIndexAutoAsync(string table, SourceTableDefine define)
    {
        var helper = GetMergeHelper();
        var index = helper.Wrap("IX_" + table);
        var groups = define.Columns.Where(x => x.IsGroup).Select(x => helper.Wrap(x.Field)).ToList();
        var res = await ExecuteNonQueryAsync($"DROP INDEX IF EXISTS {index}");
        if (groups.Count != 0)
        {
            res += await ExecuteNonQueryAsync(
                $"CREATE INDEX {index} ON {helper.Wrap(table)} ({string.Join(", ", groups)})");
        }

        return res;
    }

    public void Dispose()
    {
        Connection.Dispose();
    }
}

public static class DbConnectionExtensions
{
    /// <summary>
    /// Runs sql, opening the connection first when it is closed.
    /// </summary>
    public static async Task<int> ExecuteNonQueryAsync(this DbConnection connection, string sql, int timeout = 30)
    {
        if (connection.State != ConnectionState.Open)
        {
            await connection.OpenAsync();
        }

        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = timeout;
        return await command.ExecuteNonQueryAsync();
    }
}

/// <summary>
/// The data definition statements that a data source hands out.
/// </summary>
public class DatabaseCreateAdapter
{
    public DatabaseCreateAdapter(SqlType sqlType)
    {
        wrapper = MergeHelper.GetMethodWrapper(sqlType);
    }

    private readonly MethodWrapper wrapper;

    public string GenericDropTableSql(string table)
    {
        return $"DROP TABLE IF EXISTS {wrapper.Quto(table)}";
    }
}
