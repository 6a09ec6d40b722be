// Stand-in for the FastBIRe library, which is not served here: SQLite only, written from the
// calls of CMS.Unit.DataConfig.Abstractions. Builds column definitions, their SQLite types and
// the SQL that computes each one from the source table.
using System;
using System.Data;

namespace FastBIRe;

public class SourceTableColumnBuilder
{
    public SourceTableColumnBuilder(MergeHelper helper)
    {
        Helper = helper;
    }

    public MergeHelper Helper { get; }
    public int Precision { get; } = 18;
    public int Scale { get; } = 4;
    public int StringLen { get; } = 255;
    public int DateTimeLen { get; } = 8;

    /// <summary>
    /// The declared type: DECIMAL(precision,scale), DATETIME or VARCHAR(length).
    /// </summary>
    public string Type(DbType type, params int[] args)
    {
        string name;
        switch (type)
        {
            case DbType.Decimal:
                name = "DECIMAL";
                break;
            case DbType.DateTime:
                name = "DATETIME";
                break;
            case DbType.String:
                name = "VARCHAR";
                break;
            default:
                throw new NotSupportedException(type.ToString());
        }

        return args.Length == 0 ? name : $"{name}({string.Join(",", args)})";
    }

    /// <summary>
    /// The bytes that a decimal of this precision takes.
    /// </summary>
    public int GetDecimalByteLen(int precision)
    {
        return precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;
    }

    /// <summary>
    /// The comment and the scale are not kept: SQLite declares neither.
    /// </summary>
    public TableColumnDefine Column(string field, string type, bool nullable, int length, string id, string comment,
        int scale)
    {
        return new TableColumnDefine(field, type, nullable, length) { Id = id };
    }

    /// <summary>
    /// A column computed from sourceField: its date part, its aggregate, or for None the value itself.
    /// </summary>
    public SourceTableColumnDefine Method(string sourceField, ToRawMethod method, TableColumnDefine dest,
        bool isGroup, bool onlySet, string sourceType, bool sourceNullable, int sourceLength)
    {
        var column = Helper.Wrap(sourceField);
        var raw = TimeDataMigrationHelper.Sql(Helper, column, method);
        if (string.IsNullOrEmpty(raw))
        {
            raw = method switch
            {
                ToRawMethod.None => column,
                ToRawMethod.DistinctCount => $"COUNT(DISTINCT {column})",
                _ => $"{method.ToString().ToUpperInvariant()}({column})"
            };
        }

        return new SourceTableColumnDefine(dest)
        {
            SourceField = sourceField,
            Method = method,
            IsGroup = isGroup,
            OnlySet = onlySet,
            SourceType = sourceType,
            SourceNullable = sourceNullable,
            SourceLength = sourceLength,
            Raw = raw
        };
    }

    public SourceTableColumnDefine DecimalRaw(string field, string raw, string id, bool isGroup, bool onlySet,
        bool sourceNullable, bool destNullable = true, int? scale = null, int? precision = null)
    {
        var p = precision ?? Precision;
        return Raw(Column(field, Type(DbType.Decimal, p, scale ?? Scale), destNullable, GetDecimalByteLen(p), id,
            null, 0), raw, isGroup, onlySet, sourceNullable);
    }

    /// <summary>
    /// precision is the string's length.
    /// </summary>
    public SourceTableColumnDefine StringRaw(string field, string raw, string id, bool isGroup, bool onlySet,
        bool sourceNullable, int? precision = null)
    {
        var len = precision ?? StringLen;
        return Raw(Column(field, Type(DbType.String, len), true, len, id, null, 0), raw, isGroup, onlySet,
            sourceNullable);
    }

    public SourceTableColumnDefine DateTimeRaw(string field, string raw, string id, bool isGroup, bool onlySet,
        bool sourceNullable, bool destNullable = true)
    {
        return Raw(Column(field, Type(DbType.DateTime), destNullable, DateTimeLen, id, null, 0), raw, isGroup,
            onlySet, sourceNullable);
    }

    /// <summary>
    /// A time column that keeps the latest time of sourceField in its group.
    /// </summary>
    public SourceTableColumnDefine DateTime(string field, string sourceField, bool isGroup = false,
        bool onlySet = false, bool sourceNullable = true)
    {
        var type = Type(DbType.DateTime);
        return Method(sourceField, ToRawMethod.Max, Column(field, type, true, DateTimeLen, null, null, 0), isGroup,
            onlySet, type, sourceNullable, DateTimeLen);
    }

    static SourceTableColumnDefine Raw(TableColumnDefine dest, string raw, bool isGroup, bool onlySet,
        bool sourceNullable)
    {
        return new SourceTableColumnDefine(dest)
        {
            Raw = raw,
            IsGroup = isGroup,
            OnlySet = onlySet,
            SourceNullable = sourceNullable
        };
    }
}
