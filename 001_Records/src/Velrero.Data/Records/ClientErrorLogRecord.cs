/*
 * Holds one client-side error report and inserts it as a single row into
 * velrero.client_error_logs. Create checks ErrorId, serializes the whole record to JSON and the
 * Context dictionary on its own, then passes each property as a named parameter to DB.ExecuteAsync
 * and turns its outcome into a boolean result. Failures other than cancellation come back as an
 * unsuccessful result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Velrero.Data.Database;

namespace Velrero.Data.Records;

public sealed class ClientErrorLogRecord
{
    /// <summary>
    /// Web defaults write camelCase property names, so payload_json holds keys such as
    /// "occurredAtUtc" rather than the C# names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public DateTime OccurredAtUtc { get; set; }

    public string ErrorId { get; set; } = string.Empty;

    /// <summary>
    /// Used as stored unless the caller sets another level.
    /// </summary>
    public string Level { get; set; } = "Error";

    public bool IsFatal { get; set; }

    public bool IsUnhandled { get; set; }

    public string? ApplicationName { get; set; }

    public string? ApplicationVersion { get; set; }

    public string? BuildDate { get; set; }

    public string? InstanceId { get; set; }

    public string? UserName { get; set; }

    public string? MachineName { get; set; }

    public string? OsVersion { get; set; }

    public int ProcessId { get; set; }

    public int ThreadId { get; set; }

    public string? Source { get; set; }

    public string? Operation { get; set; }

    public string? ExceptionType { get; set; }

    public string? Message { get; set; }

    public string? StackTrace { get; set; }

    public string? InnerException { get; set; }

    public string? ErrorData { get; set; }

    public string? RemoteAddress { get; set; }

    /// <summary>
    /// Stored twice: on its own in context_json and again inside payload_json; an empty dictionary
    /// leaves context_json NULL.
    /// </summary>
    public Dictionary<string, string> Context { get; set; } = [];

    /// <summary>
    /// Stores one client runtime error.
    /// </summary>
    /// <param name="item">Client error payload to persist.</param>
    /// <param name="ct">Cancellation token forwarded to database execution.</param>
    /// <returns>Result describing whether the log row was inserted successfully.</returns>
    public static async Task<DB.SingleResult<bool>> Create(ClientErrorLogRecord item, CancellationToken ct = default)
    {
        // A null item throws to the caller, because this check runs before the try block that
        // turns errors into results.
        ArgumentNullException.ThrowIfNull(item);

        // Empty or whitespace-only ids are rejected without touching the database.
        if (string.IsNullOrWhiteSpace(item.ErrorId))
        {
            return new DB.SingleResult<bool>
            {
                Success = false,
                Item = false,
                ErrorMessage = "ErrorId cannot be empty."
            };
        }

        try
        {
            // Replaces a null Context on the caller's object, so the Count check below cannot
            // throw and the payload shows an empty object instead of null.
            item.Context ??= [];

            var payloadJson = JsonSerializer.Serialize(item, JsonOptions);

            // An empty map becomes null, so the column gets SQL NULL rather than the text "{}".
            var contextJson = item.Context.Count == 0
                ? null
                : JsonSerializer.Serialize(item.Context, JsonOptions);

            // The CASE stores NULL for a null or empty context before the jsonb cast is reached;
            // the payload is cast directly because it is always a serialized object.
            const string sql = @"INSERT INTO velrero.client_error_logs (
    occurred_at_utc,
    error_id,
    level,
    is_fatal,
    is_unhandled,
    application_name,
    application_version,
    build_date,
    instance_id,
    user_name,
    machine_name,
    os_version,
    process_id,
    thread_id,
    source,
    operation,
    exception_type,
    message,
    stack_trace,
    inner_exception,
    error_data,
    remote_address,
    context_json,
    payload_json
)
VALUES (
    @OccurredAtUtc,
    @ErrorId,
    @Level,
    @IsFatal,
    @IsUnhandled,
    @ApplicationName,
    @ApplicationVersion,
    @BuildDate,
    @InstanceId,
    @UserName,
    @MachineName,
    @OsVersion,
    @ProcessId,
    @ThreadId,
    @Source,
    @Operation,
    @ExceptionType,
    @Message,
    @StackTrace,
    @InnerException,
    @ErrorData,
    @RemoteAddress,
    CASE
        WHEN @ContextJson IS NULL OR @ContextJson = '' THEN NULL
        ELSE @ContextJson::jsonb
    END,
    @PayloadJson::jsonb
);";

            // Property names of the anonymous object must match the @ parameters in the SQL;
            // ContextJson and PayloadJson are named explicitly because their locals differ, so
            // renaming any property means editing the SQL too.
            var result = await DB.ExecuteAsync(
                    sql,
                    new
                    {
                        item.OccurredAtUtc,
                        item.ErrorId,
                        item.Level,
                        item.IsFatal,
                        item.IsUnhandled,
                        item.ApplicationName,
                        item.ApplicationVersion,
                        item.BuildDate,
                        item.InstanceId,
                        item.UserName,
                        item.MachineName,
                        item.OsVersion,
                        item.ProcessId,
                        item.ThreadId,
                        item.Source,
                        item.Operation,
                        item.ExceptionType,
                        item.Message,
                        item.StackTrace,
                        item.InnerException,
                        item.ErrorData,
                        item.RemoteAddress,
                        ContextJson = contextJson,
                        PayloadJson = payloadJson
                    },
                    cancellationToken: ct)
                .ConfigureAwait(false);

            // Item simply mirrors Success, and the database error details are carried through
            // unchanged.
            return new DB.SingleResult<bool>
            {
                Success = result.Success,
                Item = result.Success,
                ErrorMessage = result.ErrorMessage,
                ErrorType = result.ErrorType,
                ErrorStackTrace = result.ErrorStackTrace,
                ErrorData = result.ErrorData
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so callers see it as cancellation, not as a failed insert.
            throw;
        }
        catch (Exception x)
        {
            // Serialization or other unexpected errors land here; ErrorData stays unset, unlike
            // the database-failure path above.
            return new DB.SingleResult<bool>
            {
                Success = false,
                Item = false,
                ErrorMessage = x.Message,
                ErrorType = x.GetType().FullName,
                ErrorStackTrace = x.StackTrace
            };
        }
    }
}
