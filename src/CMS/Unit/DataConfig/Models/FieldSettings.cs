using System;
using System.Globalization;

namespace CMS.Unit.DataConfig.Models;

public static class FieldSettings
{
    /// <summary>
    /// Week of the year, weeks starting on Monday and week 1 holding the first of January.
    /// </summary>
    public static int GetWeak(DateTime time)
    {
        return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
    }

    /// <summary>
    /// Quarter of the year, 1 to 4.
    /// </summary>
    public static int GetQuarter(DateTime time)
    {
        return (time.Month + 2) / 3;
    }
}
