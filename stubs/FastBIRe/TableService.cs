// Stand-in for the FastBIRe library, which is not served here: SQLite only, written from the
// calls of CMS.Unit.DataConfig.Abstractions. Creates tables and migrates their columns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FastBIRe;

public class TableService
{
    public TableService(MigrationService migrationService)
    {
        MigrationService = migrationService;
        helper = migrationService.GetMergeHelper();
    }

    private readonly MergeHelper helper;

    public MigrationService MigrationService { get; }

    /// <summary>
    /// A new table holds the key column "_id" alone (ModelConst.IdName of the library).
    /// </summary>
    public Task<int> CreateTableIfNotExistsAsync(string table)
    {
        return MigrationService.ExecuteNonQueryAsync(
            $"CREATE TABLE IF NOT EXISTS {helper.Wrap(table)} ({helper.Wrap("_id")} INTEGER PRIMARY KEY AUTOINCREMENT)");
    }

    /// <summary>
    /// Brings the table's columns from olds to needs, matching them by Id: a column whose field
    /// was renamed is renamed, a missing one is added, one whose type differs is retyped with its
    /// values kept, and one of olds that needs no longer holds is dropped.
    /// </summary>
    public async Task MigrationAsync(string table, IList<TableColumnDefine> needs, IList<TableColumnDefine> olds)
    {
        var name = helper.Wrap(table);
        var columns = MigrationService.Reader.Table(table).Columns
            .ToDictionary(x => x.Name, x => x.DataType.TypeName);
        foreach (var need in needs)
        {
            var old = olds.FirstOrDefault(x => x.Id == need.Id && x.Field != need.Field);
            if (old != null && columns.ContainsKey(old.Field) && !columns.ContainsKey(need.Field))
            {
                await MigrationService.ExecuteNonQueryAsync(
                    $"ALTER TABLE {name} RENAME COLUMN {helper.Wrap(old.Field)} TO {helper.Wrap(need.Field)}");
                columns[need.Field] = columns[old.Field];
                columns.Remove(old.Field);
            }

            var field = helper.Wrap(need.Field);
            if (!columns.TryGetValue(need.Field, out var type))
            {
                await MigrationService.ExecuteNonQueryAsync($"ALTER TABLE {name} ADD COLUMN {field} {need.Type}");
            }
            else if (!string.Equals(type, need.Type, StringComparison.OrdinalIgnoreCase))
            {
                var temp = helper.Wrap(need.Field + "_migrating");
                await MigrationService.ExecuteNonQueryAsync(new[]
                {
                    $"ALTER TABLE {name} ADD COLUMN {temp} {need.Type}",
                    $"UPDATE {name} SET {temp} = {field}"
                });
                await DropColumnAsync(name, field, $"ALTER TABLE {name} RENAME COLUMN {temp} TO {field}");
            }

            columns[need.Field] = need.Type;
        }

        foreach (var old in olds.Where(x => needs.All(n => n.Id != x.Id && n.Field != x.Field)))
        {
            if (columns.Remove(old.Field))
            {
                await DropColumnAsync(name, helper.Wrap(old.Field));
            }
        }
    }

    /// <summary>
    /// SQLite refuses to drop a column that a trigger names, so such triggers are set aside and
    /// made again after the statements in then; with none, the column is gone and so are they.
    /// </summary>
    private Task<int> DropColumnAsync(string table, string column, params string[] then)
    {
        var triggers = MigrationService.Reader.Triggers().Where(x => x[1].Contains(column)).ToList();
        return MigrationService.ExecuteNonQueryAsync(triggers.Select(x => $"DROP TRIGGER {helper.Wrap(x[0])}")
            .Append($"ALTER TABLE {table} DROP COLUMN {column}").Concat(then)
            .Concat(then.Length == 0 ? Enumerable.Empty<string>() : triggers.Select(x => x[1])));
    }

    /// <summary>
    /// Migrates the table to the destination columns of define; in EffectMode with EffectTrigger
    /// the source table gets a trigger that merges its new rows into the table.
    /// </summary>
    public async Task MigrationAsync(string table, SourceTableDefine define, IList<TableColumnDefine> olds,
        bool syncIndex)
    {
        await MigrationAsync(table, define.Columns.ToList<TableColumnDefine>(), olds);
        var trigger = helper.Wrap($"{table}_effect_{define.Table}");
        await MigrationService.ExecuteNonQueryAsync($"DROP TRIGGER IF EXISTS {trigger}");
        if (MigrationService.EffectMode && MigrationService.EffectTrigger)
        {
            await MigrationService.ExecuteNonQueryAsync(
                $"CREATE TRIGGER {trigger} AFTER INSERT ON {helper.Wrap(define.Table)} BEGIN " +
                $"{helper.CompileInsert(table, define)}; {helper.CompileUpdate(table, define)}; END");
        }

        if (syncIndex)
        {
            await MigrationService.SyncIndexAutoAsync(table, define);
        }
    }
}
