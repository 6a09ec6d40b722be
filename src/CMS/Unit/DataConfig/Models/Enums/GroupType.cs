namespace CMS.Unit.DataConfig.Models.Enums;

/// <summary>
/// 分组类型
/// </summary>
public enum GroupType
{
    None,
    GroupBy
}
