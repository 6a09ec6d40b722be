using System;
using System.Globalization;

namespace CMS.DataPersistence;

public static class DateTimeToStringHelper
{
    /// <summary>
    /// The full time, "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public static string ToFullString(DateTime time)
    {
        return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
