namespace CMS.Unit.DataConfig.Models.Enums;

/// <summary>
/// 节点类型 of a node in the folder tree.
/// </summary>
public enum NodeType
{
}
