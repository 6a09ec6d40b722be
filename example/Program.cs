// The README's example: files a few sales in the project "demo" in SQLite files of the folder
// given, sums them by product and month into an aggregate table, prints it and drops it.
using System;
using System.IO;
using System.Linq;
using CMS.Unit.DataConfig.Abstractions;
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using Example;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;

// The one argument is the folder that holds the SQLite files; any other count prints the usage and
// exits with code 1.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: Example FOLDER");
    return 1;
}

// SQLite makes a missing database file when it opens it, but not the folder around it, so the
// folder is made first; an existing folder is left as it is.
Directory.CreateDirectory(args[0]);
// The project id is demo, so its data database is demo_data, which SqliteFolderProvider opens as
// demo_data.db in the folder.
var project = new FixedProjectAccessor("demo");
var provider = new SqliteFolderProvider(args[0]);
var logger = NullLogger.Instance;
var providers = Array.Empty<IDataMigrationProvider>();

var product = new FilingTableField { Id = "f1", FieldName = "产品", FieldType = FieldType.String };
var amount = new FilingTableField { Id = "f2", FieldName = "数量", FieldType = FieldType.Number };
var time = DataMigratorHelper.ModelTimeField(providers, "sales");
var filing = new[]
{
    DataMigratorHelper.ConvertToMig(product, providers, "sales"),
    DataMigratorHelper.ConvertToMig(amount, providers, "sales"), time
};
// Makes the table sales with the product, amount and time fields, passing an empty list of old
// fields.
await DataMigratorHelper.RunMigratorAsync(project, provider, "sales", filing, Array.Empty<MigrateTableField>(),
    logger);

// The cast holds because SqliteFolderProvider always hands out a SqliteConnection.
using (var connection = (SqliteConnection)provider.GetDbConnection("demo_data"))
{
    connection.Open();
    using var insert = connection.CreateCommand();
    insert.CommandText = "INSERT INTO sales (产品, 数量, 记录时间) VALUES ($product, $amount, $time)";
    foreach (var (name, value, at) in new[]
             {
                 ("apple", 3m, new DateTime(2024, 3, 5, 9, 0, 0)), ("apple", 5m, new DateTime(2024, 3, 20, 14, 0, 0)),
                 ("pear", 2m, new DateTime(2024, 3, 7, 8, 30, 0)), ("apple", 4m, new DateTime(2024, 4, 1, 10, 0, 0))
             })
    {
        // AddWithValue appends, so without clearing, the second row would add a second $product
        // and the other names again.
        insert.Parameters.Clear();
        insert.Parameters.AddWithValue("$product", name);
        insert.Parameters.AddWithValue("$amount", value);
        insert.Parameters.AddWithValue("$time", at);
        insert.ExecuteNonQuery();
    }
}

// Grouped by product and month, the four rows above give three groups: apple in March with 3 + 5 =
// 8 over 2 rows, pear in March with 2 over 1, and apple in April with 4 over 1. a5 leaves
// HandleType at None, which makes it a formula field, so it takes no source field.
var sums = new[]
{
    MigrateAggregationField.From(new AggregateTableField
    {
        Id = "a1", FieldName = "产品", FieldType = FieldType.String, HandleType = HandleType.Copy,
        GroupType = GroupType.GroupBy
    }, product, providers, "by_month"),
    MigrateAggregationField.From(new AggregateTableField
    {
        Id = "a2", FieldName = "月份", FieldType = FieldType.DateTime, HandleType = HandleType.GroupMonth,
        GroupType = GroupType.GroupBy
    }, time, providers, "by_month"),
    MigrateAggregationField.From(new AggregateTableField
    {
        Id = "a3", FieldName = "总数", FieldType = FieldType.Decimal, HandleType = HandleType.Summarize
    }, amount, providers, "by_month"),
    MigrateAggregationField.From(new AggregateTableField
    {
        Id = "a4", FieldName = "笔数", FieldType = FieldType.Decimal, HandleType = HandleType.Count
    }, amount, providers, "by_month"),
    MigrateAggregationField.From(new AggregateTableField
    {
        Id = "a5", FieldName = "均数", FieldType = FieldType.Decimal, Formula = "[总数] / [笔数]"
    }, (MigrateFillingField)null, providers, "by_month")
};
// recordTime is passed to the table migration below but not to RunAggerDataAsync.
var recordTime = MigrateAggregationField.From(new AggregateTableField
{
    Id = ModelConst.TimeStampName, FieldName = ModelConst.TimeStampName, FieldType = FieldType.DateTime, HandleType = HandleType.Max
}, time, providers, "by_month");
await DataMigratorHelper.RunMigratorAggerAsync(project, provider, "sales", "by_month", sums.Append(recordTime),
    Array.Empty<MigrateFillingField>(), logger, withEffect: false);

var count = await DataMigratorHelper.RunAggerDataAsync(project, provider, "sales", "by_month", sums, logger);
Console.WriteLine($"rows affected: {count}");
using (var connection = provider.GetDbConnection("demo_data"))
{
    connection.Open();
    using var select = connection.CreateCommand();
    // Ordering by product and month gives the printed rows a fixed order.
    select.CommandText = "SELECT 产品, 月份, 总数, 笔数, 均数, 记录时间 FROM by_month ORDER BY 产品, 月份";
    using var reader = select.ExecuteReader();
    while (reader.Read())
    {
        // Prints every column of the row, joined by " | ".
        Console.WriteLine(string.Join(" | ", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
    }
}

// Drops by_month only; this call does not name sales.
await DataMigratorHelper.RunDropAsync(project, provider, "by_month");
return 0;
