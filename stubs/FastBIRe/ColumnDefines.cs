// Stand-in for the FastBIRe library, which is not served here: SQLite only, written from the
// calls of CMS.Unit.DataConfig.Abstractions. The column definitions the migrations and merges use.
using System.Collections.Generic;

namespace FastBIRe;

/// <summary>
/// How a source column becomes a destination column: a date part, an aggregate or a plain copy.
/// </summary>
public enum ToRawMethod
{
    None,
    Year,
    Quarter,
    Month,
    Week,
    Day,
    Hour,
    Minute,
    Second,
    Sum,
    Count,
    Min,
    Max,
    Avg,
    DistinctCount
}

public class TableColumnDefine
{
    public TableColumnDefine(string field, string type, bool nullable, int length)
    {
        Field = field;
        Type = type;
        Nullable = nullable;
        Length = length;
    }

    public string Field { get; }

    /// <summary>
    /// The declared type, such as VARCHAR(255).
    /// </summary>
    public string Type { get; set; }

    public bool Nullable { get; set; }
    public int Length { get; }
    public string Id { get; set; }
    public bool ExpandDateTime { get; set; }
}

/// <summary>
/// A destination column and the source side it is computed from.
/// </summary>
public class SourceTableColumnDefine : TableColumnDefine
{
    public SourceTableColumnDefine(TableColumnDefine dest)
        : base(dest.Field, dest.Type, dest.Nullable, dest.Length)
    {
        Id = dest.Id;
        ExpandDateTime = dest.ExpandDateTime;
    }

    /// <summary>
    /// Null for a formula column.
    /// </summary>
    public string SourceField { get; set; }

    public ToRawMethod Method { get; set; }
    public bool IsGroup { get; set; }
    public bool OnlySet { get; set; }

    public string SourceType { get; set; }
    public bool SourceNullable { get; set; }
    public int SourceLength { get; set; }
    public bool SourceExpandDateTime { get; set; }

    /// <summary>
    /// The SQL over the source table that gives the column's value; for a formula column the
    /// formula, whose [field] names ExpressionReplement rewrites.
    /// </summary>
    public string Raw { get; set; }

    public void SetExpandDateTime(bool dest, bool source)
    {
        ExpandDateTime = dest;
        SourceExpandDateTime = source;
    }

    /// <summary>
    /// Makes both sides not null.
    /// </summary>
    public SourceTableColumnDefine AllNotNull()
    {
        Nullable = false;
        SourceNullable = false;
        return this;
    }
}

public class SourceTableDefine
{
    public SourceTableDefine(string table, List<SourceTableColumnDefine> columns)
    {
        Table = table;
        Columns = columns;
    }

    /// <summary>
    /// The source table.
    /// </summary>
    public string Table { get; }

    public List<SourceTableColumnDefine> Columns { get; }
}
