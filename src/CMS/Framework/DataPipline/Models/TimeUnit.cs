namespace CMS.Framework.DataPipline.Models;

/// <summary>
/// 时间单位 of a retention or cache time span.
/// </summary>
public enum TimeUnit
{
}
