using CMS.Unit.DataConfig.Models.Enums;

namespace CMS.Unit.DataConfig.Models;

/// <summary>
/// 聚合表字段; Formula names other fields in square brackets.
/// </summary>
public class AggregateTableField
{
    public string Id { get; set; }
    public string FieldName { get; set; }
    public FieldType FieldType { get; set; }
    public HandleType HandleType { get; set; }
    public GroupType GroupType { get; set; }
    public string Formula { get; set; }
}
