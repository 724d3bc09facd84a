// Stand-in for the maker's utility library Qualedor.Utils (not served anywhere):
// only the members that Qualedor.Blazor calls, each doing its real work.
namespace Qualedor.Utils;

public static class LoggingUtils
{
    /// <summary>Writes the exception, with its inner exceptions and stack trace, to the standard error stream.</summary>
    public static void LogError(Exception exception)
    {
        Console.Error.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] ERROR {exception?.GetFullMessage(" | ")}{Environment.NewLine}{exception?.StackTrace}");
    }
}
