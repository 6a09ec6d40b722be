/*
 * Checks how configured fields become column definitions, without touching a database.
 * MigratorTypeInfo lookups and time formatting are checked by field name. Filling and aggregation
 * fields are checked for their types, their raw methods and their source definitions. Rendered
 * column types come from a column builder over an in-memory SQLite connection, and a
 * DefaultDataMigrationProvider can override the type of one table's field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CMS.Unit.DataConfig.Abstractions;
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using FastBIRe;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests;

/// <summary>
/// The jobs that turn configured fields into column definitions.
/// </summary>
public class FieldTests
{
    static readonly IDataMigrationProvider[] None = Array.Empty<IDataMigrationProvider>();

    static SourceTableColumnBuilder Builder()
    {
        // Column builder from a migration service over an in-memory SQLite connection. These tests
        // only use it to render column types.
        return new MigrationService(new SqliteConnection("Data Source=:memory:")).GetColumnBuilder("a", "b");
    }

    [Fact]
    public void MigratorTypeInfo_FindsFieldsAndTheirTypes()
    {
        // Two fields share id 1, and the timestamp field is given as a String with the Year
        // handle.
        var info = new MigratorTypeInfo(new List<MigratorFieldInfo>
        {
            new() { Id = "1", Name = "a", Type = FieldType.String },
            new() { Id = "1", Name = "b", Type = FieldType.Number, HandleType = HandleType.Copy },
            new() { Id = "2", Name = ModelConst.TimeStampName, Type = FieldType.String, HandleType = HandleType.Year },
            new() { Id = "3", Name = "d", Type = FieldType.Decimal }
        });

        // With duplicate ids, the first field's name is kept.
        Assert.Equal("a", info.IdNameMap["1"]);
        var time = info.GetField(ModelConst.TimeStampName);
        // The timestamp field comes back with its name as id, type DateTime and no handle, despite
        // the String type and Year handle it was given.
        Assert.Equal((ModelConst.TimeStampName, FieldType.DateTime, HandleType.Unknow),
            (time.Id, time.Type, time.HandleType));
        // String maps to string, Number to decimal and the timestamp to DateTime. A Decimal field
        // and an unknown name both give null.
        Assert.Equal(new[] { typeof(string), typeof(decimal), typeof(DateTime), null, null },
            new[] { "a", "b", ModelConst.TimeStampName, "d", "x" }.Select(info.GetFieldType));
        Assert.Equal((FieldType.Decimal, FieldType.Unknow), (info.GetFieldTypeOrUnknow("d"), info.GetFieldTypeOrUnknow("x")));
        Assert.Equal((HandleType.Copy, HandleType.Unknow), (info.GetHandleTypeOrUnknow("b"), info.GetHandleTypeOrUnknow("x")));
    }

    [Fact]
    public void FormatTime_CutsTheTimeToTheFieldsGranularity()
    {
        var types = new[]
        {
            HandleType.Year, HandleType.Month, HandleType.Day, HandleType.Hour, HandleType.Minute, HandleType.Week,
            HandleType.Quarter, HandleType.Copy
        };
        var info = new MigratorTypeInfo(types
            .Select(x => new MigratorFieldInfo { Id = x.ToString(), Name = x.ToString(), HandleType = x }).ToList());
        var time = new DateTime(2024, 8, 5, 9, 7, 3);

        // For 2024-08-05 09:07:03, Week gives week 32 of 2024 and Quarter gives the third quarter
        // as "2024-03". Copy keeps the full seconds.
        Assert.Equal(new[]
            {
                "2024", "2024-08", "2024-08-05", "2024-08-05 09", "2024-08-05 09:07", "2024-32", "2024-03",
                "2024-08-05 09:07:03"
            },
            types.Select(x => info.FormatTime(x.ToString(), time)));
        // A name with no field falls back to the full timestamp.
        Assert.Equal("2024-08-05 09:07:03", info.FormatTime("unknown", time));
    }

    class Blacklist : IMigrationBlacklistProvider
    {
        public string[] Ids;

        public Task<string[]> GetBlacklistIdsAsync()
        {
            return Task.FromResult(Ids);
        }
    }

    [Fact]
    public async Task MigrationBlacklists_GiveTheDistinctUnion()
    {
        // b is in both lists but appears once in the result, in the order it was first seen.
        var lists = new MigrationBlacklists { new Blacklist { Ids = new[] { "a", "b" } }, new Blacklist { Ids = new[] { "b", "c" } } };

        Assert.Equal(new[] { "a", "b", "c" }, await lists.GetBlacklistIdsAsync());
    }

    [Fact]
    public void DefaultDataMigrationProvider_RetypesOnlyItsTableAndField()
    {
        var builder = Builder();
        var providers = new IDataMigrationProvider[] { new DefaultDataMigrationProvider("t1", "a", "TEXT") };

        // Only field a of table t1 gets TEXT. The same name on another table, or another name on
        // t1, keeps the String default VARCHAR(255).
        Assert.Equal(new[] { "TEXT", "VARCHAR(255)", "VARCHAR(255)" }, new[] { ("a", "t1"), ("b", "t1"), ("a", "t2") }
            .Select(x => new MigrateFillingField("1", x.Item1, FieldType.String, providers, x.Item2).ToDefine(builder).Type));
    }

    [Fact]
    public void ConvertToMig_CarriesTheFieldsSettings()
    {
        var filing = new FilingTableField { Id = "f", FieldName = "v", FieldType = FieldType.Number };
        var field = new AggregateTableField
        {
            Id = "a", FieldName = "s", FieldType = FieldType.Decimal, HandleType = HandleType.Summarize,
            GroupType = GroupType.GroupBy, Formula = "[x]"
        };

        var sum = MigrateAggregationField.From(field, filing, None, "t");
        // GroupBy sets IsGroup and the formula becomes Function. This field is not OnlySet and
        // allows a null source.
        Assert.Equal(("a", "s", FieldType.Decimal, "t", HandleType.Summarize, true, false, true, "[x]"),
            (sum.Id, sum.Name, sum.FieldType, sum.TableId, sum.HandleType, sum.IsGroup, sum.OnlySet, sum.SourceNullable, sum.Function));
        Assert.Equal(("f", "v", FieldType.Number), (sum.FillingField.Id, sum.FillingField.Name, sum.FillingField.FieldType));
        // From keeps only the id, name and type of the aggregate field.
        var old = MigrateFillingField.From(field, None, "t");
        Assert.Equal(("a", "s", FieldType.Decimal), (old.Id, old.Name, old.FieldType));

        var time = MigrateAggregationField.From(new AggregateTableField { Id = "r", FieldName = ModelConst.TimeStampName },
            DataMigratorHelper.ModelTimeField(None, "t"), None, "t");
        // A field sourced from the model time field is not grouped, is OnlySet and does not allow
        // a null source.
        Assert.Equal((false, true, false, ModelConst.TimeStampName, FieldType.DateTime),
            (time.IsGroup, time.OnlySet, time.SourceNullable, time.FillingField.Id, time.FillingField.FieldType));
    }

    [Fact]
    public void MigrateTableField_TypesEachFieldType()
    {
        var builder = Builder();

        // Number is stored as VARCHAR(255), not as a numeric type, and only DateTime asks for date
        // expansion. The type lengths are 9, 8 and 255.
        Assert.Equal(new[]
            {
                (DbType.Decimal, "DECIMAL(18,4)", 9, false), (DbType.DateTime, "DATETIME", 8, true),
                (DbType.String, "VARCHAR(255)", 255, false)
            },
            new[] { FieldType.Decimal, FieldType.DateTime, FieldType.Number }.Select(x =>
            {
                var field = new MigrateFillingField("1", "a", x, None, "t");
                return (field.DbType, field.GetRawType(builder), field.GetTypeLength(builder), field.ToDefine(builder).ExpandDateTime);
            }));
    }

    [Fact]
    public void ToRaw_MapsEachHandleType()
    {
        var handles = new[]
        {
            HandleType.GroupYear, HandleType.GroupQuarter, HandleType.GroupMonth, HandleType.GroupWeek,
            HandleType.GroupDay, HandleType.GroupHour, HandleType.GroupMinute, HandleType.GroupSecond,
            HandleType.Copy, HandleType.Summarize, HandleType.Count, HandleType.Min, HandleType.First,
            HandleType.Max, HandleType.Last, HandleType.Avg, HandleType.CountDistinct
        };

        // First maps to Min, Last maps to Max and Copy maps to no method. HandleType.None has no
        // raw method and throws.
        Assert.Equal(new[]
        {
            ToRawMethod.Year, ToRawMethod.Quarter, ToRawMethod.Month, ToRawMethod.Week, ToRawMethod.Day,
            ToRawMethod.Hour, ToRawMethod.Minute, ToRawMethod.Second, ToRawMethod.None, ToRawMethod.Sum,
            ToRawMethod.Count, ToRawMethod.Min, ToRawMethod.Min, ToRawMethod.Max, ToRawMethod.Max, ToRawMethod.Avg,
            ToRawMethod.DistinctCount
        }, handles.Select(MigrateAggregationField.ToRaw));
        Assert.Throws<NotSupportedException>(() => MigrateAggregationField.ToRaw(HandleType.None));
    }

    [Fact]
    public void ToSourceDefine_AggregatesTheSourceOrTakesTheFormula()
    {
        var builder = Builder();
        var amount = new MigrateFillingField("f", "v", FieldType.Number, None, "t");
        var providers = new IDataMigrationProvider[] { new DefaultDataMigrationProvider("t", "m", "TEXT") };

        // Field m on table t matches the provider, so its column type is TEXT, while the source
        // keeps the Number type VARCHAR(255). SourceField is the source's name v, and GroupMonth
        // becomes the Month method.
        var month = new MigrateAggregationField("a", "m", FieldType.DateTime, amount, providers, "t")
        {
            HandleType = HandleType.GroupMonth, IsGroup = true
        }.ToSourceDefine(builder);
        Assert.Equal(("a", "v", ToRawMethod.Month, "VARCHAR(255)", "TEXT", true, true, true),
            (month.Id, month.SourceField, month.Method, month.SourceType, month.Type, month.IsGroup, month.ExpandDateTime,
                month.SourceExpandDateTime));

        Assert.Equal(new[] { ("DECIMAL(18,4)", "[s] * 2"), ("VARCHAR(255)", "[s] * 2"), ("DATETIME", "[s] * 2") },
            new[] { FieldType.Decimal, FieldType.String, FieldType.DateTime }.Select(x =>
            {
                // With a function, Raw is the function as given and the type follows the
                // FieldType. The provider does not apply because table u does not match it.
                var s = new MigrateAggregationField("b", "m", x, amount, providers, "u") { Function = "[s] * 2" }
                    .ToSourceDefine(builder);
                return (s.Type, s.Raw);
            }));
        // With neither a source field nor a function there is nothing to define the column from,
        // so NotSupportedException is thrown.
        Assert.Throws<NotSupportedException>(() =>
            new MigrateAggregationField("c", "n", FieldType.Number, null, None, "t").ToSourceDefine(builder));
    }
}
