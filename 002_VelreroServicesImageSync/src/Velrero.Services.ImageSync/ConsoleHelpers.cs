/*
 * Writes console messages, coloring success lines green, warnings yellow and errors red, and reads
 * a password typed without echo. Each colored writer saves the current foreground color and
 * restores it afterwards, so later plain output keeps its earlier color.
 */
using System;
using System.Text;

namespace Velrero.Services.ImageSync;

internal static class ConsoleHelpers
{
    public static void WriteInfo(string message)
    {
        Console.WriteLine(message);
    }

    public static void WriteSuccess(string message)
    {
        var previous = Console.ForegroundColor;
        Console.ForegroundColor = ConsoleColor.Green;
        Console.WriteLine(message);
        Console.ForegroundColor = previous;
    }

    public static void WriteWarning(string message)
    {
        var previous = Console.ForegroundColor;
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine(message);
        Console.ForegroundColor = previous;
    }

    public static void WriteError(string message)
    {
        var previous = Console.ForegroundColor;
        Console.ForegroundColor = ConsoleColor.Red;
        Console.Error.WriteLine(message);
        Console.ForegroundColor = previous;
    }

    /// <summary>
    /// The shown body always returns a string, which is empty if Enter is the first key pressed.
    /// </summary>
    public static string? ReadPassword()
    {
        var password = new StringBuilder();

        while (true)
        {
            // Passing intercept true keeps the typed key from being echoed to the screen.
            var key = Console.ReadKey(intercept: true);

            if (key.Key == ConsoleKey.Enter)
            {
                Console.WriteLine();
                break;
            }

            if (key.Key == ConsoleKey.Backspace)
            {
                // Backspace on an empty buffer does nothing.
                if (password.Length > 0)
                    password.Length--;
                continue;
            }

            // Control characters such as Tab or Escape are dropped.
            if (!char.IsControl(key.KeyChar))
                password.Append(key.KeyChar);
        }

        return password.ToString();
    }
}
