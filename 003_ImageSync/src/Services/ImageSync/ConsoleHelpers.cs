/*
 * Console output and input helpers for the sync tool. The Write methods print one line each, some
 * in a colour. ReadPassword reads a line of input without showing the typed characters.
 */
using System;
using System.Linq;
using System.Text;

namespace Velrero.Services.ImageSync
{
    internal static class ConsoleHelpers
    {
        public static void WriteInfo(string message) => Console.WriteLine(message);

        public static void WriteSuccess(string message)
        {
            // The colour is set just for this line and reset afterwards, so later plain writes are
            // not tinted.
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        public static void WriteWarning(string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        public static void WriteError(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        public static string ReadPassword()
        {
            var buffer = new StringBuilder();

            while (true)
            {
                // intercept: true stops the key from being echoed, so nothing typed appears on
                // screen.
                var key = Console.ReadKey(intercept: true);

                if (key.Key == ConsoleKey.Enter)
                {
                    // The intercepted Enter is not echoed either, so this moves the cursor to the
                    // next line by hand.
                    Console.WriteLine();
                    return buffer.ToString();
                }

                if (key.Key == ConsoleKey.Backspace)
                {
                    // Backspace on an empty buffer is ignored. For example, typing a, b,
                    // Backspace, c, then Enter returns "ac".
                    if (buffer.Length > 0)
                        buffer.Length--;
                    continue;
                }

                // Control keys such as Tab or Escape are dropped, so only printable characters
                // reach the result.
                if (!char.IsControl(key.KeyChar))
                    buffer.Append(key.KeyChar);
            }
        }
    }
}
