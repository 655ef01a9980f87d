namespace Velrero.Services.ImageSync;

/// <summary>
/// Times as the database keeps them: timestamptz columns, written and read back as UTC.
/// </summary>
internal static class DatabaseTime
{
    public static DateTime Now() => FromUtc(DateTime.UtcNow);

    public static DateTime FromUtc(DateTime utc) => DateTime.SpecifyKind(utc, DateTimeKind.Utc);
}
