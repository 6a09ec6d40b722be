/*
 * Lists the field types; Unknow is the zero value, which an unset field gets.
 */
namespace CMS.Unit.DataConfig.Models.Enums;

/// <summary>
/// 字段类型
/// </summary>
public enum FieldType
{
    Unknow,
    String,
    Number,
    Decimal,
    DateTime
}
