/*
 * A filing table field, made of an id, a name and a FieldType, each of which can be set after
 * construction.
 */
using CMS.Unit.DataConfig.Models.Enums;

namespace CMS.Unit.DataConfig.Models;

/// <summary>
/// 归档表字段
/// </summary>
public class FilingTableField
{
    public string Id { get; set; }
    public string FieldName { get; set; }
    public FieldType FieldType { get; set; }
}
