/*
 * Describes table fields that are turned into FastBIRe column defines for migration. The base
 * class maps FieldType to a DbType, a raw SQL type and a byte length through the column builder.
 * It then lets each IDataMigrationProvider adjust the finished define. Filling fields use the base
 * conversion as it is. Aggregation fields add a HandleType, a group flag and a link to their
 * filling field. ToSourceDefine then builds either an aggregate over that field or a raw
 * expression column from Function.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using FastBIRe;

namespace CMS.Unit.DataConfig.Abstractions;

public abstract class MigrateTableField
{
    protected MigrateTableField(string id, string name, FieldType fieldType,
        IEnumerable<IDataMigrationProvider> dataMigrationProviders, string tableId)
    {
        Id = id;
        Name = name;
        FieldType = fieldType;
        DataMigrationProviders = dataMigrationProviders;
        TableId = tableId;
    }

    public string Id { get; }
    public string Name { get; }
    public FieldType FieldType { get; }

    public IEnumerable<IDataMigrationProvider> DataMigrationProviders { get; }
    public string TableId { get; }

    /// <summary>
    /// 是否自动扩充日期
    /// </summary>
    public bool ExpandDateTime { get; set; } = true;

    /// <summary>
    /// 数据类型
    /// </summary>
    public DbType DbType
    {
        get
        {
            // Only Decimal and DateTime have their own DbType. String and any other FieldType fall
            // back to DbType.String.
            switch (FieldType)
            {
                case FieldType.Decimal:
                    return DbType.Decimal;
                case FieldType.DateTime:
                    return DbType.DateTime;
                default:
                    return DbType.String;
            }
        }
    }

    /// <summary>
    /// 获得构建类型
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    public string GetRawType(SourceTableColumnBuilder builder)
    {
        // Decimal columns take the builder's precision and scale, DateTime needs no size, and
        // everything else is sized by StringLen.
        switch (FieldType)
        {
            case FieldType.Decimal:
                return builder.Type(DbType, builder.Precision,
                    builder.Scale);
            case FieldType.DateTime:
                return builder.Type(DbType);
            default:
                return builder.Type(DbType, builder.StringLen);
        }
    }

    /// <summary>
    /// Returns the byte length matching GetRawType's choice: the decimal byte length for the
    /// builder's precision, DateTimeLen, or StringLen.
    /// </summary>
    public int GetTypeLength(SourceTableColumnBuilder builder)
    {
        switch (FieldType)
        {
            case FieldType.Decimal:
                return builder.GetDecimalByteLen(builder.Precision);
            case FieldType.DateTime:
                return builder.DateTimeLen;
            default:
                return builder.StringLen;
        }
    }


    /// <summary>
    /// 转换成定义
    /// </summary>
    /// <param name="builder">构造器</param>
    /// <returns></returns>
    public TableColumnDefine ToDefine(SourceTableColumnBuilder builder, bool destNullable = true)
    {
        // The column is created with the raw type and length above and is nullable at the
        // destination unless destNullable is false.
        var s = builder.Column(Name, GetRawType(builder),
            destNullable, GetTypeLength(builder), null, null, 0);

        // Date expansion is applied only to DateTime fields, even when ExpandDateTime is left at
        // true.
        s.ExpandDateTime = ExpandDateTime && FieldType == FieldType.DateTime;
        s.Id = Id;
        // Providers run last, after Id is set, so a matching DefaultDataMigrationProvider can
        // replace the type chosen above.
        foreach (var dm in DataMigrationProviders)
        {
            dm.Modify(TableId, s);
        }

        return s;
    }
}

public class MigrateFillingField : MigrateTableField
{
    public MigrateFillingField(string id, string name, FieldType fieldType,
        IEnumerable<IDataMigrationProvider> dataMigrationProviders, string tableId) :
        base(id, name, fieldType, dataMigrationProviders, tableId)
    {
    }

    public static MigrateFillingField From(FilingTableField field,
        IEnumerable<IDataMigrationProvider> dataMigrationProviders, string tableId)
    {
        return DataMigratorHelper.ConvertToMig(field,
            dataMigrationProviders, tableId);
    }

    public static MigrateFillingField From(AggregateTableField field,
        IEnumerable<IDataMigrationProvider> dataMigrationProviders, string tableId)
    {
        return DataMigratorHelper.ConvertToMig(field,
            dataMigrationProviders, tableId);
    }
}


/// <summary>
/// An aggregated column whose value comes either from a filling field through HandleType or from
/// the raw formula in Function.
/// </summary>
public class MigrateAggregationField : MigrateTableField
{
    public MigrateAggregationField(string id, string name, FieldType fieldType, MigrateFillingField fillingField,
        IEnumerable<IDataMigrationProvider> dataMigrationProviders, string tableId) :
        base(id, name, fieldType, dataMigrationProviders, tableId)
    {
        FillingField = fillingField;
    }

    public bool IsGroup { get; set; }
    public bool OnlySet { get; set; }

    public bool SourceNullable { get; set; } = true;


    public HandleType HandleType { get; set; }


    public string Function { get; set; }


    public MigrateFillingField FillingField { get; }

    /// <summary>
    /// 转成RawMethod
    /// </summary>
    /// <param name="handleType"></param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException"></exception>
    public static ToRawMethod ToRaw(HandleType handleType)
    {
        // First maps to Min and Last to Max, and Copy maps to None. HandleType.None and any value
        // not listed throw NotSupportedException.
        switch (handleType)
        {
            case HandleType.GroupYear:
                return ToRawMethod.Year;
            case HandleType.GroupQuarter:
                return ToRawMethod.Quarter;
            case HandleType.GroupMonth:
                return ToRawMethod.Month;
            case HandleType.GroupWeek:
                return ToRawMethod.Week;
            case HandleType.GroupDay:
                return ToRawMethod.Day;
            case HandleType.GroupHour:
                return ToRawMethod.Hour;
            case HandleType.GroupMinute:
                return ToRawMethod.Minute;
            case HandleType.GroupSecond:
                return ToRawMethod.Second;
            case HandleType.Copy:
                return ToRawMethod.None;
            case HandleType.Summarize:
                return ToRawMethod.Sum;
            case HandleType.Count:
                return ToRawMethod.Count;
            case HandleType.Min:
            case HandleType.First:
                return ToRawMethod.Min;
            case HandleType.Max:
            case HandleType.Last:
                return ToRawMethod.Max;
            case HandleType.Avg:
                return ToRawMethod.Avg;
            case HandleType.CountDistinct:
                return ToRawMethod.DistinctCount;
            default:
                throw new NotSupportedException(handleType.ToString());
        }
    }

    /// <summary>
    /// 转换成Raw
    /// </summary>
    /// <returns></returns>
    public ToRawMethod ToRaw()
    {
        return ToRaw(HandleType);
    }

    public SourceTableColumnDefine ToSourceDefine(SourceTableColumnBuilder builder)
    {
        // The aggregate branch is taken only when there is a filling field and HandleType is not
        // None, which also keeps ToRaw from throwing on None.
        if (FillingField != null && HandleType != HandleType.None)
        {
            // The method define pairs this column's type, length and nullability with those of the
            // filling field it reads, so both sides of the aggregate are typed.
            var s = builder.Method(FillingField.Name, ToRaw(), builder.Column(Name, GetRawType(builder), SourceNullable,
                    GetTypeLength(builder), null, null, 0),
                IsGroup, OnlySet, FillingField.GetRawType(builder), SourceNullable,
                FillingField.GetTypeLength(builder));
            s.Id = Id;
            var expandDateTime = ExpandDateTime && FieldType == FieldType.DateTime;
            // The same flag is passed for both arguments, so date expansion is on only for
            // DateTime fields with ExpandDateTime set.
            s.SetExpandDateTime(expandDateTime, expandDateTime);
            foreach (var dm in DataMigrationProviders)
            {
                dm.Modify(TableId, s);
            }

            return s;
        }
        else
        {
            // Without a filling field, or with HandleType None, the column is a raw expression
            // built from Function. Unlike the aggregate branch, this branch sets neither Id nor
            // date expansion.
            SourceTableColumnDefine s = null;
            switch (FieldType)
            {
                case FieldType.Decimal:
                    s = builder.DecimalRaw(Name, Function,
                        null,
                        IsGroup,
                        OnlySet, SourceNullable, false, null, precision: null);
                    break;
                case FieldType.String:
                    s = builder.StringRaw(Name, Function,
                        null,
                        IsGroup,
                        OnlySet, SourceNullable, precision: null);
                    break;
                case FieldType.DateTime:
                    s = builder.DateTimeRaw(Name, Function,
                        null,
                        IsGroup,
                        OnlySet, SourceNullable, false);
                    break;
                default:
                    // Only Decimal, String and DateTime columns can be raw expressions, and any
                    // other FieldType throws here.
                    throw new NotSupportedException($"{FieldType}");
            }

            foreach (var dm in DataMigrationProviders)
            {
                dm.Modify(TableId, s);
            }

            return s;
        }
    }

    public static MigrateAggregationField From(AggregateTableField field, MigrateFillingField fillingField,
        IEnumerable<IDataMigrationProvider> providers, string tableId)
    {
        return DataMigratorHelper.ConvertToMig(field, fillingField,
            providers, tableId);
    }

    /// <summary>
    /// Converts the FilingTableField into a MigrateFillingField first, with the same providers and
    /// table id, and then builds the aggregation field on top of it.
    /// </summary>
    public static MigrateAggregationField From(AggregateTableField field, FilingTableField fillingField,
        IEnumerable<IDataMigrationProvider> providers, string tableId)
    {
        return DataMigratorHelper.ConvertToMig(field,
            DataMigratorHelper.ConvertToMig(fillingField, providers, tableId),
            providers, tableId);
    }
}
