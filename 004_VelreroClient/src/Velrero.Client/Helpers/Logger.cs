/*
 * Writes each log entry as its own indented JSON file in a Logs folder one level above the
 * application's base directory, and returns a short error id that callers show to users. Error,
 * Fatal and the OnException handlers all lead into Write, which builds an AppLoggerRecord from the
 * exception, the caller's message and context, the session info and the page last set through
 * SetCurrentPage. A per-thread flag stops logging from re-entering itself, and a failure while
 * writing is recorded in a separate fallback file whose own errors are swallowed. The current page
 * fields are shared across threads under one lock; file writes are not locked.
 */
using Microsoft.UI.Xaml;
using Velrero.Client.Dialogs;
using Velrero.Data.Database;
using Velrero.Data.Records;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Velrero.Client.Helpers
{
    public static class Logger
    {
        /// <summary>
        /// Guards only the two current-page fields.
        /// </summary>
        private static readonly object Sync = new();
        /// <summary>
        /// The false argument makes the files get written without a byte-order mark.
        /// </summary>
        private static readonly UTF8Encoding Utf8NoBom = new(false);
        /// <summary>
        /// Null properties are left out, so fields such as ReportedMessage or Context are absent
        /// from the JSON when they have no value.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        /// <summary>
        /// Each thread has its own flag, so a write in progress on one thread never suppresses
        /// logging on another.
        /// </summary>
        [ThreadStatic]
        private static bool _isWriting;

        private static string? _currentPage;
        private static string? _currentPageTitle;

        /// <summary>
        /// Needs no setup, since Write creates the logs directory whenever it writes.
        /// </summary>
        public static void Initialize()
        {
        }

        public static string Error(Exception exception, string source, string operation, IReadOnlyDictionary<string, string>? context = null, string? message = null)
        {
            ArgumentNullException.ThrowIfNull(exception);
            return Write("Error", exception, source, operation, message, context, false);
        }

        public static string Error(string message, string source, string operation, IReadOnlyDictionary<string, string>? context = null)
        {
            return Write("Error", null, source, operation, message, context, false);
        }

        public static string Fatal(Exception exception, string source, string operation, bool isUnhandled = true, IReadOnlyDictionary<string, string>? context = null, string? message = null)
        {
            ArgumentNullException.ThrowIfNull(exception);
            return Write("Fatal", exception, source, operation, message, context, isUnhandled);
        }

        /// <summary>
        /// Walks the InnerException chain, so a wrapper whose inner exception is a
        /// PostgresException at any depth also returns true.
        /// </summary>
        public static bool IsBusinessDatabaseException(Exception exception)
        {
            ArgumentNullException.ThrowIfNull(exception);

            if (exception is Npgsql.PostgresException)
            {
                return true;
            }

            return exception.InnerException is not null && IsBusinessDatabaseException(exception.InnerException);
        }

        public static string BuildUserMessage(string errorId)
        {
            return $"Wystapil nieoczekiwany blad aplikacji. Identyfikator bledu: {errorId}.";
        }

        public static string GetLogsDirectoryPath()
        {
            // Example: a base directory of C:\App\bin\ resolves to C:\App\Logs.
            return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "Logs"));
        }

        public static void SetCurrentPage(string? pageName, string? pageTitle = null)
        {
            lock (Sync)
            {
                // Blank names are stored as null, and line breaks become spaces.
                _currentPage = Clean(pageName);
                _currentPageTitle = Clean(pageTitle);
            }
        }

        public static void FlushAndClose()
        {
            // The client currently uses a synchronous file-per-entry logger.
        }

        public static void OnException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // A thrown object that is not an Exception is wrapped with its ToString text, so Fatal
            // always receives a non-null exception.
            Exception fallbackException = e.ExceptionObject as Exception ?? new InvalidOperationException(e.ExceptionObject?.ToString() ?? "Unknown unhandled exception.");
            Fatal(fallbackException, sender?.GetType().Name ?? "AppDomain", "AppDomain.CurrentDomain.UnhandledException", true);
        }

        public static void OnException(object? sender, FirstChanceExceptionEventArgs e)
        {
            if (e.Exception is null)
            {
                return;
            }

            // First-chance events fire for every thrown exception, including ones caught later, so
            // they are logged as warnings; an exception thrown inside Write raises this event
            // again, which the per-thread flag stops from recursing.
            Write("Warning", e.Exception, sender?.GetType().Name ?? "AppDomain", "AppDomain.CurrentDomain.FirstChanceException", null, null, false);
        }

        public static void OnException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            Error(e.Exception, sender?.GetType().Name ?? "TaskScheduler", "TaskScheduler.UnobservedTaskException");
            // Marks the task exception as observed, so the runtime treats it as handled after it
            // has been logged.
            e.SetObserved();
        }

        public static void OnException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            if (e.Exception is null)
            {
                return;
            }

            // The event's Message is passed as the message, so it appears as ReportedMessage only
            // when it differs from the exception's own message.
            Fatal(e.Exception, sender.GetType().Name, "Application.UnhandledException", true, null, e.Message);
        }

        private static string Write(string level, Exception? exception, string source, string operation, string? message, IReadOnlyDictionary<string, string>? context, bool isUnhandled)
        {
            // The id is created before the recursion check, so a nested call still returns an id
            // even though nothing is written for it.
            string errorId = CreateErrorId();

            if (_isWriting)
            {
                return errorId;
            }

            _isWriting = true;

            try
            {
                DateTime occurredAt = DateTime.Now;
                AppLoggerRecord entry = BuildEntry(errorId, level, occurredAt, exception, source, operation, message, context, isUnhandled);
                string logsDirectory = GetLogsDirectoryPath();

                Directory.CreateDirectory(logsDirectory);

                // The name joins a millisecond timestamp, the lowercased level and the id, so
                // files sort by time and two entries in the same millisecond still get different
                // names.
                string fileName = $"{occurredAt:yyyyMMdd-HHmmssfff}-{level.ToLowerInvariant()}-{errorId}.json";
                string filePath = Path.Combine(logsDirectory, fileName);
                string json = JsonSerializer.Serialize(entry, JsonOptions);
                File.WriteAllText(filePath, json, Utf8NoBom);
            }
            catch (Exception loggerException)
            {
                // Any failure while building, serializing or writing goes to the fallback file;
                // the caller still gets the id.
                WriteFallback(loggerException);
            }
            finally
            {
                // Reset in finally, so later calls on this thread can log again even after a
                // failure.
                _isWriting = false;
            }

            return errorId;
        }

        private static AppLoggerRecord BuildEntry(
            string errorId,
            string level,
            DateTime occurredAt,
            Exception? exception,
            string source,
            string operation,
            string? message,
            IReadOnlyDictionary<string, string>? context,
            bool isUnhandled)
        {
            return new AppLoggerRecord
            {
                ErrorId = errorId,
                OccurredAt = occurredAt,
                Level = level,
                ApplicationName = AppSessionInfo.ApplicationName,
                AppVersion = AppInfo.InformationalVersion.Trim(),
                InstanceId = AppSessionInfo.InstanceId,
                UserName = GetUserName(),
                MachineName = Environment.MachineName,
                OsVersion = AppSessionInfo.OsVersion,
                CurrentPageTitle = GetCurrentPageTitle(),
                CurrentPage = GetCurrentPage(),
                Source = Clean(source) ?? source,
                Operation = Clean(operation) ?? operation,
                IsUnhandled = isUnhandled,
                Message = ResolveMessage(exception, message),
                ReportedMessage = GetReportedMessage(exception, message),
                ExceptionType = exception?.GetType().FullName,
                Exception = exception?.ToString(),
                Context = BuildContext(context),
                ExceptionData = BuildExceptionData(exception),
            };
        }

        /// <summary>
        /// Order of precedence: the caller's message, then the exception's message, then the
        /// exception type name, and "Application error" when there is neither a message nor an
        /// exception.
        /// </summary>
        private static string ResolveMessage(Exception? exception, string? message)
        {
            string? cleanedMessage = Clean(message);

            if (!string.IsNullOrWhiteSpace(cleanedMessage))
            {
                return cleanedMessage;
            }

            cleanedMessage = Clean(exception?.Message);

            if (!string.IsNullOrWhiteSpace(cleanedMessage))
            {
                return cleanedMessage;
            }

            return exception?.GetType().FullName ?? "Application error";
        }

        /// <summary>
        /// Example: caller message "Save failed" with exception message "Timeout" gives "Save
        /// failed"; equal texts or a blank caller message give null. The comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        private static string? GetReportedMessage(Exception? exception, string? message)
        {
            string? cleanedMessage = Clean(message);
            string? cleanedExceptionMessage = Clean(exception?.Message);

            if (string.IsNullOrWhiteSpace(cleanedMessage))
            {
                return null;
            }

            return string.Equals(cleanedMessage, cleanedExceptionMessage, StringComparison.Ordinal)
                ? null
                : cleanedMessage;
        }

        /// <summary>
        /// Produces one line such as "a=1 | b=2"; pairs with blank values are skipped, and if every
        /// value is blank the result is null.
        /// </summary>
        private static string? BuildContext(IReadOnlyDictionary<string, string>? context)
        {
            if (context is null || context.Count == 0)
            {
                return null;
            }

            StringBuilder builder = new();

            foreach (KeyValuePair<string, string> item in context)
            {
                string? value = Clean(item.Value);

                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                AppendPair(builder, item.Key, value);
            }

            return builder.Length == 0 ? null : builder.ToString();
        }

        private static string? BuildExceptionData(Exception? exception)
        {
            if (exception?.Data is null || exception.Data.Count == 0)
            {
                return null;
            }

            // Keys are compared without case, so two Data keys that differ only in case keep the
            // later value.
            Dictionary<string, string> data = new(StringComparer.OrdinalIgnoreCase);
            int index = 0;

            foreach (DictionaryEntry entry in exception.Data)
            {
                // A null or blank key becomes Item plus its position; index counts every entry,
                // including skipped ones, so a null key on the third entry becomes Item2.
                string key = Clean(entry.Key?.ToString()) ?? $"Item{index}";
                string? value = Clean(entry.Value?.ToString());

                if (string.IsNullOrWhiteSpace(value))
                {
                    index++;
                    continue;
                }

                data[key] = value;
                index++;
            }

            return data.Count == 0 ? null : JsonSerializer.Serialize(data, JsonOptions);
        }

        private static string? GetCurrentPage()
        {
            lock (Sync)
            {
                return _currentPage;
            }
        }

        private static string? GetCurrentPageTitle()
        {
            lock (Sync)
            {
                return _currentPageTitle;
            }
        }

        private static string GetUserName()
        {
            // A configured USER_NAME takes precedence over the operating-system account name.
            string configuredUser = Config.GetStringValue("USER_NAME", string.Empty);

            if (!string.IsNullOrWhiteSpace(configuredUser))
            {
                return configuredUser;
            }

            return Environment.UserName;
        }

        private static void AppendPair(StringBuilder builder, string key, string value)
        {
            if (builder.Length > 0)
            {
                builder.Append(" | ");
            }

            builder.Append(Clean(key) ?? key);
            builder.Append('=');
            builder.Append(value);
        }

        private static string? Clean(string? value)
        {
            // Null, empty and whitespace-only input all become null, which callers use to choose a
            // fallback.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // CR and LF are each replaced on their own, so "a\r\nb" becomes "a  b" with two
            // spaces; the result is then trimmed.
            return value.Replace("\r", " ", StringComparison.Ordinal)
                .Replace("\n", " ", StringComparison.Ordinal)
                .Trim();
        }

        private static string CreateErrorId()
        {
            // Keeps the first 12 of the 32 hex digits of a new GUID, in upper case.
            return Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        }

        /// <summary>
        /// Runs while the per-thread flag is still set, so exceptions raised here do not lead back
        /// into Write through the first-chance handler.
        /// </summary>
        private static void WriteFallback(Exception exception)
        {
            try
            {
                DateTime occurredAt = DateTime.Now;
                string logsDirectory = GetLogsDirectoryPath();
                Directory.CreateDirectory(logsDirectory);

                string filePath = Path.Combine(logsDirectory, $"{occurredAt:yyyyMMdd-HHmmssfff}-logger-fallback-{CreateErrorId()}.json");
                // Uses a minimal anonymous object that does not depend on BuildEntry, with the
                // timestamp formatted the same way as in regular entries.
                string json = JsonSerializer.Serialize(new
                {
                    occurred_at = AppLoggerRecord.FormatOccurredAt(occurredAt),
                    message = "Logger internal failure.",
                    exception = exception.ToString(),
                }, JsonOptions);

                File.WriteAllText(filePath, json, Utf8NoBom);
            }
            catch
            {
                // Do not let the logger throw unhandled fallback exceptions.
            }
        }
    }
}
