// Stand-in for the FastBIRe library, which is not served here: SQLite only, written from the
// calls of CMS.Unit.DataConfig.Abstractions. The SQL that fills a destination table from the
// groups of a source table.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace FastBIRe;

public class MethodWrapper
{
    /// <summary>
    /// Quotes an identifier.
    /// </summary>
    public string Quto(string name)
    {
        return "\"" + name.Replace("\"", "\"\"") + "\"";
    }
}

public class MergeHelper
{
    public MergeHelper(SqlType sqlType)
    {
        wrapper = GetMethodWrapper(sqlType);
    }

    private readonly MethodWrapper wrapper;

    public static MethodWrapper GetMethodWrapper(SqlType sqlType)
    {
        return new MethodWrapper();
    }

    public string Wrap(string name)
    {
        return wrapper.Quto(name);
    }

    /// <summary>
    /// Adds a row for each group of the source that the destination lacks.
    /// </summary>
    public string CompileInsert(string destTable, SourceTableDefine table)
    {
        var columns = string.Join(", ", table.Columns.Select(x => Wrap(x.Field)));
        return $"INSERT INTO {Wrap(destTable)} ({columns}) SELECT {columns} FROM {Select(table)} AS s " +
            $"WHERE NOT EXISTS (SELECT 1 FROM {Wrap(destTable)} WHERE {Match(destTable, table)})";
    }

    /// <summary>
    /// Sets the values of each destination row whose group has other values in the source now.
    /// </summary>
    public string CompileUpdate(string destTable, SourceTableDefine table)
    {
        var values = table.Columns.Where(x => !x.IsGroup).ToList();
        var sets = string.Join(", ", values.Select(x => $"{Wrap(x.Field)} = s.{Wrap(x.Field)}"));
        var changed = string.Join(" OR ",
            values.Select(x => $"{Wrap(destTable)}.{Wrap(x.Field)} IS NOT s.{Wrap(x.Field)}"));
        return $"UPDATE {Wrap(destTable)} SET {sets} FROM {Select(table)} AS s " +
            $"WHERE {Match(destTable, table)} AND ({changed})";
    }

    /// <summary>
    /// The source's groups, a column each destination column; grouped by nothing it is one row.
    /// </summary>
    private string Select(SourceTableDefine table)
    {
        var groups = table.Columns.Where(x => x.IsGroup).Select(x => x.Raw).ToList();
        return $"(SELECT {string.Join(", ", table.Columns.Select(x => $"{x.Raw} AS {Wrap(x.Field)}"))} " +
            $"FROM {Wrap(table.Table)}" +
            (groups.Count == 0 ? string.Empty : $" GROUP BY {string.Join(", ", groups)}") + ")";
    }

    /// <summary>
    /// A destination row belongs to the group s when each group column matches, null matching null.
    /// </summary>
    private string Match(string destTable, SourceTableDefine table)
    {
        var match = string.Join(" AND ", table.Columns.Where(x => x.IsGroup)
            .Select(x => $"{Wrap(destTable)}.{Wrap(x.Field)} IS s.{Wrap(x.Field)}"));
        return match.Length == 0 ? "1" : match;
    }
}

/// <summary>
/// Rewrites the [field] names in formula columns to the SQL of those columns.
/// </summary>
public class ExpressionReplement
{
    private List<SourceTableColumnDefine> columns = new List<SourceTableColumnDefine>();

    public static ExpressionReplement Create(SqlType sqlType)
    {
        return new ExpressionReplement();
    }

    public void SetColumns(IEnumerable<SourceTableColumnDefine> defines)
    {
        columns = defines.ToList();
    }

    public void ReplaceFormual(IEnumerable<SourceTableColumnDefine> defines)
    {
        foreach (var item in defines.Where(x => x.SourceField == null && x.Raw != null))
        {
            item.Raw = Regex.Replace(item.Raw, @"\[([^\]]+)\]", m =>
            {
                var column = columns.FirstOrDefault(x => x.Field == m.Groups[1].Value);
                return column == null ? m.Value : $"({column.Raw})";
            });
        }
    }
}

public static class TimeDataMigrationHelper
{
    /// <summary>
    /// The SQL that cuts the time in column to the first moment of its year, quarter, month, week
    /// (from Monday), day, hour, minute or second; empty for a method that is no date part.
    /// </summary>
    public static string Sql(MergeHelper helper, string column, ToRawMethod method)
    {
        switch (method)
        {
            case ToRawMethod.Year:
                return $"strftime('%Y-01-01 00:00:00', {column})";
            case ToRawMethod.Quarter:
                return $"strftime('%Y-', {column}) || printf('%02d', (CAST(strftime('%m', {column}) AS INTEGER) + 2) / 3 * 3 - 2) || '-01 00:00:00'";
            case ToRawMethod.Month:
                return $"strftime('%Y-%m-01 00:00:00', {column})";
            case ToRawMethod.Week:
                return $"strftime('%Y-%m-%d 00:00:00', {column}, '-6 days', 'weekday 1')";
            case ToRawMethod.Day:
                return $"strftime('%Y-%m-%d 00:00:00', {column})";
            case ToRawMethod.Hour:
                return $"strftime('%Y-%m-%d %H:00:00', {column})";
            case ToRawMethod.Minute:
                return $"strftime('%Y-%m-%d %H:%M:00', {column})";
            case ToRawMethod.Second:
                return $"strftime('%Y-%m-%d %H:%M:%S', {column})";
            default:
                return string.Empty;
        }
    }
}
