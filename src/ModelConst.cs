/// <summary>
/// Shared names for the timestamp column and the id column.
/// </summary>
public static class ModelConst
{
    public const string TimeStampName = "记录时间";
    public const string IdName = "_id";
}
