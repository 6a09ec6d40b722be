namespace CMS.Unit.DataConfig.Models.Enums;

/// <summary>
/// 处理类型: the time granularity of a filing field, or how an aggregate field is grouped or
/// summed. None makes an aggregate field a formula field.
/// </summary>
public enum HandleType
{
    None,
    Unknow,
    Year,
    Quarter,
    Month,
    Week,
    Day,
    Hour,
    Minute,
    GroupYear,
    GroupQuarter,
    GroupMonth,
    GroupWeek,
    GroupDay,
    GroupHour,
    GroupMinute,
    GroupSecond,
    Copy,
    Summarize,
    Count,
    Min,
    Max,
    Avg,
    CountDistinct,
    First,
    Last
}
