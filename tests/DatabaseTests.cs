/*
 * Runs DataMigratorHelper's table jobs against real SQLite files and checks the schemas and rows
 * they leave behind. Each test gets its own temporary folder through the provider, and reads
 * results back with plain SQL through Rows. The typical order is to create the src table with
 * MakeSource, then build the aggregate dst table, insert sales with Sell, and then either let a
 * trigger update dst or call RunAggerDataAsync. Aggregate fields are built with Field and
 * RecordTime, so each test declares only names, types and handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CMS.Unit.DataConfig.Abstractions;
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using Example;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Tests;

/// <summary>
/// The jobs of DataMigratorHelper on SQLite files of a temporary folder, as a caller runs them.
/// </summary>
public class DatabaseTests : IDisposable
{
    /// <summary>
    /// Empty lists: None gives a field no data migration providers, and NoFields passed as the old
    /// fields means the call starts from no earlier columns.
    /// </summary>
    static readonly IDataMigrationProvider[] None = Array.Empty<IDataMigrationProvider>();
    static readonly MigrateTableField[] NoFields = Array.Empty<MigrateTableField>();
    /// <summary>
    /// Fixed sale time, a Wednesday. The grouping theory's expected values are its year, quarter,
    /// month, week, day, hour, minute and second starts.
    /// </summary>
    static readonly DateTime At = new DateTime(2024, 8, 7, 9, 41, 27);

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder and
    /// database files, and Dispose deletes that folder recursively.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly FixedProjectAccessor project = new FixedProjectAccessor("p");
    readonly SqliteFolderProvider provider;
    readonly ListLogger logger = new ListLogger();

    /// <summary>
    /// Source fields of the src table. The time field is the model's record-time column, which
    /// appears as 记录时间 in the column assertions.
    /// </summary>
    readonly MigrateFillingField product = new MigrateFillingField("f1", "产品", FieldType.String, None, "src");
    readonly MigrateFillingField amount = new MigrateFillingField("f2", "数量", FieldType.Number, None, "src");
    readonly MigrateFillingField time = DataMigratorHelper.ModelTimeField(None, "src");

    public DatabaseTests()
    {
        provider = new SqliteFolderProvider(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Records only the level of each log call, so a test can check that an error was logged.
    /// BeginScope returns null and every level is enabled.
    /// </summary>
    class ListLogger : ILogger
    {
        public readonly List<LogLevel> Levels = new List<LogLevel>();

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            Levels.Add(logLevel);
        }
    }

    /// <summary>
    /// Opens a new connection to the project's p_data database on each call and binds the values as
    /// positional parameters $0, $1 and so on. Every result row is returned as an object array, and
    /// inserts also go through here and return no rows.
    /// </summary>
    List<object[]> Rows(string sql, params object[] values)
    {
        using var connection = provider.GetDbConnection("p_data");
        connection.Open();
        using var command = (SqliteCommand)connection.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
        {
            command.Parameters.AddWithValue("$" + i, values[i]);
        }

        using var reader = command.ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }

        return rows;
    }

    string Columns(string table)
    {
        return string.Join(", ", Rows("SELECT name, type FROM pragma_table_info($0)", table).Select(x => $"{x[0]} {x[1]}"));
    }

    /// <summary>
    /// Inserts one sale into src. Where dst has a trigger, this insert is what updates the
    /// aggregate.
    /// </summary>
    void Sell(string name, decimal value, DateTime at)
    {
        Rows("INSERT INTO src (产品, 数量, 记录时间) VALUES ($0, $1, $2)", name, value, at);
    }

    Task MakeSource()
    {
        // Creates src with product, amount and time columns. Passing no old fields means there is
        // nothing to rename or drop.
        return DataMigratorHelper.RunMigratorAsync(project, provider, "src", new[] { product, amount, time }, NoFields, logger);
    }

    MigrateAggregationField Field(string id, string name, FieldType type, MigrateFillingField source,
        HandleType handle, bool group = false, string formula = null)
    {
        // Builds an aggregation field of table dst from the given source field. The group flag
        // maps to GroupType.GroupBy, and the formula becomes the field's Function.
        return DataMigratorHelper.ConvertToMig(new AggregateTableField
        {
            Id = id, FieldName = name, FieldType = type, HandleType = handle, Formula = formula,
            GroupType = group ? GroupType.GroupBy : GroupType.None
        }, source, None, "dst");
    }

    MigrateAggregationField RecordTime()
    {
        // Record-time column of the aggregate, taken as the Max of the source time, so each group
        // keeps its latest sale time.
        return Field(ModelConst.TimeStampName, ModelConst.TimeStampName, FieldType.DateTime, time, HandleType.Max);
    }

    [Fact]
    public async Task GetMigrationServiceAsync_ConnectsToTheProjectsDataDatabase()
    {
        using var service = await DataMigratorHelper.GetMigrationServiceAsync(project, provider);

        // Project p maps to the file p_data.db in the provider's folder.
        Assert.Equal(Path.Combine(folder, "p_data.db"),
            new SqliteConnectionStringBuilder(service.Connection.ConnectionString).DataSource);
    }

    [Fact]
    public async Task RunDefaultMigratorAsync_MakesTheTableInWalMode()
    {
        await DataMigratorHelper.RunDefaultMigratorAsync(project, provider, "t", logger);

        // A default table has only the _id column. The database is left in WAL journal mode, which
        // SQLite keeps in the file itself.
        Assert.Equal("_id INTEGER", Columns("t"));
        Assert.Equal("wal", Rows("PRAGMA journal_mode")[0][0]);
    }

    [Fact]
    public async Task RunMigratorAsync_AddsRenamesRetypesAndDropsColumnsKeepingTheirData()
    {
        var olds = new MigrateTableField[]
        {
            product, amount, new MigrateFillingField("f3", "gone", FieldType.String, None, "src")
        };
        await DataMigratorHelper.RunMigratorAsync(project, provider, "src", olds, NoFields, logger);
        // The amount column is still a Number field here, which maps to VARCHAR(255), so 12.5 is
        // stored as the string "12.5".
        Rows("INSERT INTO src (产品, 数量, gone) VALUES ($0, $1, $2)", "a", "12.5", "x");

        var needs = new MigrateTableField[]
        {
            new MigrateFillingField("f1", "名称", FieldType.String, None, "src"),
            new MigrateFillingField("f2", "数量", FieldType.Decimal, None, "src"), time
        };
        // Ids match the first run. f1 keeps its data under the new name, f2 changes from Number to
        // Decimal, f3 is dropped because it is absent from the needs, and the time field is added.
        await DataMigratorHelper.RunMigratorAsync(project, provider, "src", needs, olds, logger);

        Assert.Equal("_id INTEGER, 名称 VARCHAR(255), 数量 DECIMAL(18,4), 记录时间 DATETIME", Columns("src"));
        // The text "12.5" reads back as the real 12.5 after retyping, and the newly added time
        // column is null for the old row.
        Assert.Equal(new object[] { "a", 12.5, DBNull.Value }, Rows("SELECT 名称, 数量, 记录时间 FROM src")[0]);
    }

    [Fact]
    public async Task RunMigratorAggerAsync_MakesAColumnEachFieldAndWithEffectATrigger()
    {
        await MakeSource();
        var fields = new[]
        {
            Field("a1", "产品", FieldType.String, product, HandleType.Copy, true),
            Field("a2", "总数", FieldType.Decimal, amount, HandleType.Summarize), RecordTime()
        };
        // dst gets a trigger by default. quiet is built the same way but with withEffect false, so
        // inserts into src never reach it.
        await DataMigratorHelper.RunMigratorAggerAsync(project, provider, "src", "dst", fields,
            Array.Empty<MigrateFillingField>(), logger);
        await DataMigratorHelper.RunMigratorAggerAsync(project, provider, "src", "quiet", fields,
            Array.Empty<MigrateFillingField>(), logger, withEffect: false);
        Sell("a", 3, At);
        Sell("a", 2, At.AddDays(1));

        Assert.Equal("_id INTEGER, 产品 VARCHAR(255), 总数 DECIMAL(18,4), 记录时间 DATETIME", Columns("dst"));
        // Both sales group under a: the total is 3 + 2 = 5, read back as an integer, and the
        // record time is the later sale, one day after At.
        Assert.Equal(new object[] { "a", 5L, "2024-08-08 09:41:27" }, Rows("SELECT 产品, 总数, 记录时间 FROM dst").Single());
        Assert.Empty(Rows("SELECT * FROM quiet"));

        // Old fields rebuilt from the current dst columns, so the rerun with cleanTable only
        // empties the table and leaves its columns as they were.
        var olds = fields.Select(x => MigrateFillingField.From(new AggregateTableField
        {
            Id = x.Id, FieldName = x.Name, FieldType = x.FieldType
        }, None, "dst")).ToList();
        await DataMigratorHelper.RunMigratorAggerAsync(project, provider, "src", "dst", fields, olds, logger,
            cleanTable: true);
        Assert.Empty(Rows("SELECT * FROM dst"));
        Assert.Equal("_id INTEGER, 产品 VARCHAR(255), 总数 DECIMAL(18,4), 记录时间 DATETIME", Columns("dst"));
    }

    [Theory]
    [InlineData(HandleType.GroupYear, "2024-01-01 00:00:00")]
    [InlineData(HandleType.GroupQuarter, "2024-07-01 00:00:00")]
    [InlineData(HandleType.GroupMonth, "2024-08-01 00:00:00")]
    [InlineData(HandleType.GroupWeek, "2024-08-05 00:00:00")]
    [InlineData(HandleType.GroupDay, "2024-08-07 00:00:00")]
    [InlineData(HandleType.GroupHour, "2024-08-07 09:00:00")]
    [InlineData(HandleType.GroupMinute, "2024-08-07 09:41:00")]
    [InlineData(HandleType.GroupSecond, "2024-08-07 09:41:27")]
    public async Task RunMigratorAggerAsync_ConvertsATextGroupColumnToTheDatePartThatGroupingGives(HandleType part,
        string expected)
    {
        await MakeSource();
        Sell("a", 1, At);
        // First the group column holds the time as text, which one aggregation run fills in.
        var text = Field("a1", "时", FieldType.String, time, HandleType.Copy, true);
        await DataMigratorHelper.RunMigratorAggerAsync(project, provider, "src", "dst", new[] { text, RecordTime() },
            Array.Empty<MigrateFillingField>(), logger, withEffect: false);
        await DataMigratorHelper.RunAggerDataAsync(project, provider, "src", "dst", new[] { text }, logger);

        // Same id and name, but now DateTime with a date-part handle. The stored text is converted
        // to the start of its period: GroupWeek turns Wednesday 2024-08-07 into Monday 2024-08-05,
        // and GroupQuarter turns August into July 1.
        var datePart = Field("a1", "时", FieldType.DateTime, time, part, true);
        var olds = new[] { MigrateFillingField.From(new AggregateTableField { Id = "a1", FieldName = "时" }, None, "dst") };
        await DataMigratorHelper.RunMigratorAggerAsync(project, provider, "src", "dst", new[] { datePart, RecordTime() },
            olds, logger, withEffect: false);

        Assert.Equal(new object[] { expected, "DATETIME" },
            Rows("SELECT 时, type FROM dst, pragma_table_info($0) WHERE name = $1", "dst", "时").Single());
        // A further aggregation finds nothing to add or change, so the converted value equals what
        // grouping by that part yields.
        Assert.Equal(0, await DataMigratorHelper.RunAggerDataAsync(project, provider, "src", "dst", new[] { datePart }, logger));
    }

    [Fact]
    public async Task RunAggerDataAsync_AddsMissingGroupsAndUpdatesChangedOnes()
    {
        await MakeSource();
        var fields = new[]
        {
            Field("a1", "产品", FieldType.String, product, HandleType.Copy, true),
            Field("a2", "总数", FieldType.Decimal, amount, HandleType.Summarize),
            Field("a3", "笔数", FieldType.Decimal, amount, HandleType.Count),
            Field("a4", "最小", FieldType.Decimal, amount, HandleType.First),
            Field("a5", "最大", FieldType.Decimal, amount, HandleType.Last),
            Field("a6", "平均", FieldType.Decimal, amount, HandleType.Avg),
            Field("a7", "种类", FieldType.Decimal, amount, HandleType.CountDistinct),
            Field("a8", "均数", FieldType.Decimal, null, HandleType.None, formula: "[总数] / [笔数]")
        };
        // The table is built with the record time as well, but without a trigger, so only
        // RunAggerDataAsync fills dst.
        await DataMigratorHelper.RunMigratorAggerAsync(project, provider, "src", "dst", fields.Append(RecordTime()),
            Array.Empty<MigrateFillingField>(), logger, withEffect: false);
        Sell("a", 3, At);
        Sell("a", 3, At.AddHours(1));
        Sell("a", 6, At.AddHours(-1));
        Sell("b", 2, At);

        // Groups a and b are both new, so two rows are written. The later sale for b then changes
        // exactly one group.
        Assert.Equal(2, await DataMigratorHelper.RunAggerDataAsync(project, provider, "src", "dst", fields, logger));
        Sell("b", 4, At.AddDays(1));
        Assert.Equal(1, await DataMigratorHelper.RunAggerDataAsync(project, provider, "src", "dst", fields, logger));

        // For a, with amounts 3, 3 and 6: sum 12, count 3, First gives the minimum 3, Last the
        // maximum 6, average 4, two distinct amounts, formula 12 / 3 = 4, latest time At + 1h. For
        // b, with 2 and 4: 6, 2, 2, 4, 3, 2, 3.
        Assert.Equal(new[]
            {
                new object[] { "a", 12L, 3L, 3L, 6L, 4L, 2L, 4L, "2024-08-07 10:41:27" },
                new object[] { "b", 6L, 2L, 2L, 4L, 3L, 2L, 3L, "2024-08-08 09:41:27" }
            },
            Rows("SELECT 产品, 总数, 笔数, 最小, 最大, 平均, 种类, 均数, 记录时间 FROM dst ORDER BY 产品"));
    }

    [Fact]
    public async Task RunAggerDataAsync_LogsASqlErrorAndReturnsTheCountSoFar()
    {
        await MakeSource();
        Sell("a", 1, At);

        // The target table does not exist, so the SQL fails. The error is logged rather than
        // thrown, and the returned count is 0.
        Assert.Equal(0, await DataMigratorHelper.RunAggerDataAsync(project, provider, "src", "missing",
            new[] { Field("a1", "产品", FieldType.String, product, HandleType.Copy, true) }, logger));
        Assert.Contains(LogLevel.Error, logger.Levels);
    }

    [Fact]
    public async Task RunDropAsync_DropsTheTable()
    {
        await MakeSource();

        await DataMigratorHelper.RunDropAsync(project, provider, "src");

        // sqlite_master no longer lists src.
        Assert.Empty(Rows("SELECT name FROM sqlite_master WHERE name = $0", "src"));
    }
}
