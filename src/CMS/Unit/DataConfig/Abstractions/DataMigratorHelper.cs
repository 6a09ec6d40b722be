/*
 * Creates, migrates, fills and drops the tables of a project's "_data" data source, using
 * FastBIRe's MigrationService and TableService. Each public method reads the project id from the
 * accessor, appends "_data" and asks the provider for a connection by that name.
 * RunMigratorAggerAsync is the main path for aggregation tables. It ensures the database exists,
 * converts string date-part columns, migrates columns through RunMigratorAsync, and then migrates
 * again with effect mode on. It ends by syncing indexes and running the queued SQL. Every phase
 * opens its own MigrationService and disposes it in a finally block, so no connection is shared
 * between phases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CMS.DataPersistence;
using CMS.Project.Abstractions;
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using DatabaseSchemaReader.DataSchema;
using FastBIRe;
using Microsoft.Extensions.Logging;

namespace CMS.Unit.DataConfig.Abstractions;

public static class DataMigratorHelper
{
    /// <summary>
    /// The switch is set when this class is first used, which is before any of its methods opens an
    /// Npgsql connection.
    /// </summary>
    static DataMigratorHelper()
    {
        // Npgsql reads this AppContext switch for the whole process, so it also applies to
        // connections opened elsewhere.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
    }

    /// <summary>
    /// The caller owns the returned service and must dispose it, which also releases the connection
    /// made for the project's "_data" source.
    /// </summary>
    public static async Task<MigrationService> GetMigrationServiceAsync(IProjectAccessor projectAccessor,
        IDataSourceProvider provider)
    {
        var ds = (await projectAccessor.GetProjectAsync(false)).Info.Id + "_data";

        return new MigrationService(provider.GetDbConnection(ds));
    }

    /// <summary>
    /// Builds the provider's dialect of DROP TABLE for tableName and returns the count reported by
    /// ExecuteNonQueryAsync.
    /// </summary>
    public static async Task<int> RunDropAsync(IProjectAccessor projectAccessor, IDataSourceProvider provider,
        string tableName)
    {
        var ds = (await projectAccessor.GetProjectAsync(false)).Info.Id + "_data";
        var creator = provider.GetDatabaseCreateAdapter();
        using var dbc = provider.GetDbConnection(ds);

        var sql = creator.GenericDropTableSql(tableName);

        return await dbc.ExecuteNonQueryAsync(sql);
    }

    /// <summary>
    /// Makes sure the project database exists, then creates tableName if it is missing. On SQLite
    /// it also switches the journal to WAL, and the service's log lines are forwarded to logger.
    /// </summary>
    public static async Task RunDefaultMigratorAsync(IProjectAccessor projectAccessor, IDataSourceProvider provider,
        string tableName, ILogger logger)
    {
        var migSer = await GetMigrationServiceAsync(projectAccessor, provider);
        migSer.Logger = s =>
        {
            logger.LogInformation(s);
        };
        using (migSer)
        {
            await migSer.EnsureDatabaseCreatedAsync(migSer.Database);
            var tableSer = new TableService(migSer);
            await tableSer.CreateTableIfNotExistsAsync(tableName);
            if (provider.Name.IsSqlite())
            {
                await migSer.ExecuteNonQueryAsync("PRAGMA journal_mode=WAL;");
            }
        }
    }


    /// <summary>
    /// True for the eight GroupYear to GroupWeek handle types, whose values come from a date/time
    /// part. Every other handle type, None included, gives false.
    /// </summary>
    static bool IsDatePart(HandleType type)
    {
        switch (type)
        {
            case HandleType.GroupYear:
            case HandleType.GroupMonth:
            case HandleType.GroupHour:
            case HandleType.GroupDay:
            case HandleType.GroupMinute:
            case HandleType.GroupSecond:
            case HandleType.GroupQuarter:
            case HandleType.GroupWeek:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Runs a compiled INSERT and then an UPDATE from tableName into destName, and returns the sum
    /// of both affected-row counts. If either statement throws, the exception is logged and the
    /// count gathered so far is returned. For example, 10 inserted rows followed by a failing
    /// update returns 10.
    /// </summary>
    public static async Task<int> RunAggerDataAsync(IProjectAccessor projectAccessor, IDataSourceProvider provider,
        string tableName, string destName, IEnumerable<MigrateAggregationField> fields, ILogger logger)
    {
        int res = 0;
        var ds = (await projectAccessor.GetProjectAsync(false)).Info.Id + "_data";
        using (var migSer = new MigrationService(provider.GetDbConnection(ds)))
        {
            migSer.Connection.Open();
            if (migSer.SqlType == SqlType.SQLite)
            {
                await migSer.ExecuteNonQueryAsync("PRAGMA journal_mode=WAL;");
            }

            migSer.CommandTimeout = 0;
            var helper = migSer.GetMergeHelper();
            // "a" and "b" are the aliases the column builder uses in the generated SQL.
            var builder = migSer.GetColumnBuilder("a", "b");
            var allDefines = fields.Select(x => x.ToSourceDefine(builder))
                .ToList();
            // Column references and formulas in the defines are rewritten for this SqlType before
            // they are compiled into SQL.
            var replement = ExpressionReplement.Create(migSer.SqlType);
            replement.SetColumns(allDefines);
            replement.ReplaceFormual(allDefines);

            // The timestamp column is appended only after the formula replacement, so it is never
            // part of that rewrite. It is set-only and nullable at the source.
            allDefines.Add(builder.DateTime(ModelConst.TimeStampName, ModelConst.TimeStampName, onlySet: true, sourceNullable: true).AllNotNull());

            var table = new SourceTableDefine(tableName, allDefines);

            var sql = helper.CompileInsert(destName, table);
            var update = helper.CompileUpdate(destName, table);
            try
            {
                logger.LogInformation("{sql}", sql);
                res += await migSer.ExecuteNonQueryAsync(sql);
                logger.LogInformation("{sql}", update);
                res += await migSer.ExecuteNonQueryAsync(update);
            }
            catch (Exception e)
            {
                logger.LogError(e.ToString());
            }
        }

        return res;
    }

    /// <summary>
    /// Rebuilds destName as an aggregation of tableName. fields describe the target columns and
    /// olds the source columns. With withEffect the migration runs in effect/trigger mode, and with
    /// cleanTable all rows of destName are deleted at the end.
    /// </summary>
    public static async Task RunMigratorAggerAsync(IProjectAccessor projectAccessor, IDataSourceProvider provider,
        string tableName,
        string destName, IEnumerable<MigrateAggregationField> fields, IEnumerable<MigrateFillingField> olds,
       ILogger logger, bool withEffect = true, bool cleanTable = false)
    {
        var ds =
            (await projectAccessor.GetProjectAsync(false)).Info.Id + "_data";
        // On SQLite the connection is requested by the data-source name, while other providers get
        // an empty name before the database is ensured.
        var prefix = provider.Name.IsSqlite() ? ds : string.Empty;
        var migSer = new MigrationService(provider.GetDbConnection(prefix));
        try
        {
            migSer.Logger = s =>
            {
                logger.LogInformation(s);
            };
            await migSer.EnsureDatabaseCreatedAsync(ds);

            if (migSer.SqlType == SqlType.SQLite)
            {
                await migSer.ExecuteNonQueryAsync("PRAGMA journal_mode=WAL;");
            }
        }
        finally
        {
            migSer?.Dispose();
        }

        // endSqls collects one "SET col = col" statement for each converted date column. They run
        // in the last phase, after the column migration and the index sync.
        List<string> endSqls = new List<string>();
        if (fields.Any(x => IsDatePart(x.HandleType)))
        {
            migSer = await GetMigrationServiceAsync(projectAccessor, provider);
            try
            {
                var tb = migSer.Reader.Table(destName);

                if (tb != null)
                {
                    var helper = migSer.GetMergeHelper();


                    foreach (var item in fields.Where(x => IsDatePart(x.HandleType)))
                    {
                        var col = tb.FindColumn(item.Name);
                        // Only date-part columns that already exist in destName with a string type
                        // are converted. A missing table or column is skipped.
                        if (col != null && col.DataType.IsString)
                        {
                            var sql = TimeDataMigrationHelper.Sql(helper, helper.Wrap(item.Name),
                                MigrateAggregationField.ToRaw(item.HandleType));
                            if (!string.IsNullOrEmpty(sql))
                            {
                                // The dialect expression from TimeDataMigrationHelper is applied
                                // to the whole column. An empty expression means no UPDATE is run
                                // and nothing is queued.
                                sql = $"UPDATE {helper.Wrap(destName)} SET {helper.Wrap(item.Name)} = {sql}";
                                logger.LogInformation("Begin migration for time {table}.{column}\n {sql}", destName,
                                    item.Name, sql);
                                var effect = await migSer.ExecuteNonQueryAsync(sql);
                                logger.LogInformation("{table}.{column} effect {res}", destName, item.Name, effect);

                                endSqls.Add($"UPDATE {helper.Wrap(destName)} SET {helper.Wrap(item.Name)} = {helper.Wrap(item.Name)}");
                            }
                        }

                    }
                }
            }
            finally
            {
                migSer?.Dispose();
            }
        }

        // Migrates the columns of destName first, treating the aggregation fields as the target
        // and the filling fields as the old definitions.
        await RunMigratorAsync(projectAccessor, provider, destName, fields, olds, logger);

        migSer = await GetMigrationServiceAsync(projectAccessor, provider);
        try
        {
            await migSer.Connection.OpenAsync();
            if (withEffect)
            {
                // Effect mode and triggers are enabled only for this second migration, which maps
                // tableName's aggregated fields onto destName.
                migSer.EffectMode = true;
                migSer.EffectTrigger = true;
            }

            migSer.Logger = s =>
            {
                logger.LogInformation(s);
            };

            var builder = migSer.GetColumnBuilder("a", "b");
            var targetFields=fields.Select(x => x.ToSourceDefine(builder))
                .ToList();
            var sourceFields=olds.Select(x => x.ToDefine(builder))
                .ToList();

            var tableSer = new TableService(migSer);
            var targetTable = new SourceTableDefine(tableName, targetFields);

            await tableSer.CreateTableIfNotExistsAsync(destName);
            // The final false argument is passed to TableService.MigrationAsync together with the
            // source-side defines built from olds.
            await tableSer.MigrationAsync(destName, targetTable, sourceFields,false);
        }
        finally
        {
            migSer?.Dispose();
        }

        migSer = await GetMigrationServiceAsync(projectAccessor, provider);
        try
        {
            migSer.Logger = s =>
            {
                logger.LogInformation(s);
            };

            var builder = migSer.GetColumnBuilder("a", "b");

            var targetTable = new SourceTableDefine(tableName,
                fields.Select(x => x.ToSourceDefine(builder)).ToList());

            // Indexes are synced only on non-SQLite databases. Any exception from the sync is
            // swallowed, so the queued updates and the cleanup below still run.
            try
            {
                if (migSer.SqlType != SqlType.SQLite)
                {
                    await migSer.SyncIndexAutoAsync(destName,
                        targetTable);
                }
            }
            catch (Exception)
            {
            }

            await migSer.ExecuteNonQueryAsync(endSqls);

            if (cleanTable)
            {
                // The table name is quoted with the dialect's method wrapper. Only the rows are
                // deleted, and the table and its columns stay.
                var sql = $"DELETE FROM {MergeHelper.GetMethodWrapper(migSer.SqlType).Quto(destName)};";
                await migSer.ExecuteNonQueryAsync(sql);
            }
        }
        finally
        {
            migSer?.Dispose();
        }
    }


    /// <summary>
    /// Ensures the database named ds exists through a connection requested with an empty name.
    /// Then, on the project's "_data" connection, it creates tableName if needed and migrates its
    /// columns from the olds defines to the fields defines.
    /// </summary>
    public static async Task RunMigratorAsync(IProjectAccessor projectAccessor, IDataSourceProvider provider,
        string tableName,
        IEnumerable<MigrateTableField> fields, IEnumerable<MigrateTableField> olds,
        ILogger logger)
    {
        var ds =
            (await projectAccessor.GetProjectAsync(false)).Info.Id + "_data";
        var migSer = new MigrationService(provider.GetDbConnection(string.Empty));
        try
        {
            migSer.Logger = s =>
            {
                logger.LogInformation(s);
            };
            await migSer.EnsureDatabaseCreatedAsync(ds);
        }
        finally
        {
            migSer?.Dispose();
        }

        migSer = await GetMigrationServiceAsync(projectAccessor, provider);
        try
        {
            migSer.Logger = s =>
            {
                logger.LogInformation(s);
            };

            var builder = migSer.GetColumnBuilder("a", "b");
            var needs = fields.Select(x => x.ToDefine(builder))
                .ToList();
            var from = olds.Select(x => x.ToDefine(builder))
                .ToList();
            var tableSer = new TableService(migSer);
            await tableSer.CreateTableIfNotExistsAsync(tableName);
            await tableSer.MigrationAsync(tableName, needs, from);
        }
        finally
        {
            migSer?.Dispose();
        }
    }


    /// <summary>
    /// The timestamp column uses ModelConst.TimeStampName as both its id and its name, and is typed
    /// DateTime.
    /// </summary>
    public static MigrateFillingField ModelTimeField(IEnumerable<IDataMigrationProvider> providers, string tableId)
    {
        return new MigrateFillingField(ModelConst.TimeStampName, ModelConst.TimeStampName, FieldType.DateTime, providers, tableId);
    }

    public static MigrateFillingField ConvertToMig(FilingTableField field,
        IEnumerable<IDataMigrationProvider> providers, string tableId)
    {
        return new MigrateFillingField(field.Id, field.FieldName, field.FieldType, providers, tableId);
    }

    public static MigrateFillingField ConvertToMig(AggregateTableField field,
        IEnumerable<IDataMigrationProvider> providers, string tableId)
    {
        return new MigrateFillingField(field.Id, field.FieldName,field.FieldType,
            providers, tableId);
    }

    /// <summary>
    /// Always reports a null string length and simply passes the field's own FieldType through.
    /// </summary>
    public static FieldType GetHandleType(FilingTableField field, out int? strLen)
    {
        strLen = null;
        return field.FieldType;
    }

    /// <summary>
    /// Only the timestamp field is set-only and non-nullable at the source. IsGroup is true just
    /// for GroupBy fields, and the formula becomes Function, which ToSourceDefine uses when it
    /// builds a raw expression.
    /// </summary>
    public static MigrateAggregationField ConvertToMig(AggregateTableField field,
        MigrateFillingField fillingField, IEnumerable<IDataMigrationProvider> providers, string tableId)
    {
        return new MigrateAggregationField(field.Id, field.FieldName, field.FieldType, fillingField, providers,
            tableId)
        {
            HandleType = field.HandleType,
            IsGroup = field.GroupType == GroupType.GroupBy,
            OnlySet = field.FieldName == ModelConst.TimeStampName,
            SourceNullable = field.FieldName != ModelConst.TimeStampName,
            Function = field.Formula
        };
    }
}
