using System;

public static class VALVAVELTime
{
    private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Milliseconds since the Unix epoch, as Java's System.currentTimeMillis.
    /// </summary>
    public static long CurrentJavaTime()
    {
        return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
    }

    /// <summary>
    /// A play time as text: 83000 gives "1:23", 3723000 gives "1:02:03".
    /// </summary>
    public static string MSToString(long ms)
    {
        TimeSpan span = TimeSpan.FromMilliseconds(Math.Max(ms, 0));
        if (span.TotalHours >= 1)
        {
            return string.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
        }
        return string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
    }
}
