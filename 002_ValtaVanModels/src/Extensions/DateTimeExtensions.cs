namespace ValtaVan.Models.Extensions;

public static class DateTimeExtensions
{
    // Milliseconds since 1970, sent with every write and compared with the server's timestamps.
    public static long ToUnixTimestamp(this DateTime dateTime)
    {
        return new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)).ToUnixTimeMilliseconds();
    }

    // Key of a day's log, "M_d_yyyy".
    public static string CreateKey(this DateTime dateTime)
    {
        return $"{dateTime.Month}_{dateTime.Day}_{dateTime.Year}";
    }
}
