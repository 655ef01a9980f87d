/*
 * Dialog that sends one message to the distinct instances behind a set of selected active
 * sessions. ConfigureSessions turns the sessions into a list of distinct instance ids, counting
 * blank and repeated ones. UpdateDescription derives the summary text and the primary button state
 * from those counts. The primary click handler keeps the dialog open through a deferral, checks
 * the message, sends to each target in turn, and lets the dialog close only after every send
 * completes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Client.Helpers;
using Velrero.Data.Records;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Velrero.Client.Dialogs;

public sealed partial class SendSessionsMessageDialog : ContentDialog
{
    /// <summary>
    /// Non-null sessions as passed in; ConfigureSessions derives _targetSessions and both counters
    /// from this list.
    /// </summary>
    private readonly List<ActiveSessionRecord> _selectedSessions = [];
    private readonly List<SessionTarget> _targetSessions = [];
    /// <summary>
    /// Sessions skipped because their instance id repeats an earlier one.
    /// </summary>
    private int _duplicateSessionCount;
    private int _missingInstanceCount;

    public SendSessionsMessageDialog()
    {
        this.InitializeComponent();
        // Called with empty lists, so a dialog built without sessions shows the "select at least
        // one" text and a disabled primary button.
        this.UpdateDescription();
    }

    public int SelectedSessionCount => _selectedSessions.Count;

    public int TargetInstanceCount => _targetSessions.Count;

    public int DuplicateSessionCount => _duplicateSessionCount;

    public int MissingInstanceCount => _missingInstanceCount;

    public static SendSessionsMessageDialog CreateForSessions(IEnumerable<ActiveSessionRecord> sessions)
    {
        SendSessionsMessageDialog dialog = new();
        dialog.ConfigureSessions(sessions);
        return dialog;
    }

    /// <summary>
    /// Resets all state first, so calling it again replaces rather than adds to the previous
    /// selection.
    /// </summary>
    public void ConfigureSessions(IEnumerable<ActiveSessionRecord> sessions)
    {
        _selectedSessions.Clear();
        _targetSessions.Clear();
        _duplicateSessionCount = 0;
        _missingInstanceCount = 0;

        if (sessions != null)
            _selectedSessions.AddRange(sessions.Where(x => x != null));

        // Ids are trimmed and compared ignoring case: " ab12 " then "AB12" yield one target "ab12"
        // and a duplicate count of 1; the first spelling is kept.
        HashSet<string> seenInstanceIds = new(StringComparer.OrdinalIgnoreCase);

        foreach (ActiveSessionRecord session in _selectedSessions)
        {
            string instanceId = Normalize(session.InstanceId);
            if (string.IsNullOrWhiteSpace(instanceId))
            {
                _missingInstanceCount++;
                continue;
            }

            if (!seenInstanceIds.Add(instanceId))
            {
                _duplicateSessionCount++;
                continue;
            }

            _targetSessions.Add(new SessionTarget(instanceId));
        }

        UpdateDescription();
    }

    private void UpdateDescription()
    {
        _Message.Text = string.Empty;
        // Sending is possible only when at least one target survived filtering.
        IsPrimaryButtonEnabled = _targetSessions.Count > 0;

        if (_selectedSessions.Count == 0)
        {
            _Description.Text = "Select at least one session before sending a message.";
            return;
        }

        if (_targetSessions.Count == 0)
        {
            _Description.Text = "None of the selected sessions contain a valid instance identifier, so no message can be sent.";
            return;
        }

        List<string> parts =
        [
            $"The message will be sent to {FormatCount(_targetSessions.Count, "instance", "instances")}."
        ];

        // For example, 3 sessions with one blank id and two equal ids give "The message will be
        // sent to 1 instance. Some selected sessions will be skipped."
        if (_duplicateSessionCount > 0 || _missingInstanceCount > 0)
            parts.Add("Some selected sessions will be skipped.");

        _Description.Text = string.Join(" ", parts);
    }

    private async void SendSessionsMessageDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The deferral keeps the dialog waiting while the send is awaited.
        ContentDialogButtonClickDeferral deferral = args.GetDeferral();
        // Set to cancel first, so every early return or exception keeps the dialog open; it is
        // cleared only after SendAsync finishes.
        args.Cancel = true;

        try
        {
            _Message.Text = string.Empty;
            // Both buttons are disabled during the send so it cannot be started twice or the
            // dialog dismissed through the secondary button mid-send.
            IsPrimaryButtonEnabled = false;
            IsSecondaryButtonEnabled = false;

            if (_targetSessions.Count == 0)
            {
                _Message.Text = "There is no valid target instance for this message.";
                return;
            }

            // A blank title becomes null here and SendAsync passes it on as an empty string; only
            // the message is required.
            string title = Normalize(TitleBox.Text);
            string message = Normalize(MessageBox.Text);
            if (string.IsNullOrWhiteSpace(message))
            {
                _Message.Text = "Message cannot be empty.";
                return;
            }

            await SendAsync(title, message);
            args.Cancel = false;
        }
        catch (Exception ex)
        {
            // The error is logged and the user sees a message built from the returned id, with the
            // dialog left open.
            string id = Logger.Error(ex, nameof(SendSessionsMessageDialog), nameof(SendSessionsMessageDialog_PrimaryButtonClick), null, null);
            _Message.Text = Logger.BuildUserMessage(id);
        }
        finally
        {
            // Restores the button states on every path; completing the deferral last lets the
            // dialog act on the final value of args.Cancel.
            IsPrimaryButtonEnabled = _targetSessions.Count > 0;
            IsSecondaryButtonEnabled = true;
            deferral.Complete();
        }
    }

    /// <summary>
    /// Sends one after another; if a send throws, the remaining targets are skipped while earlier
    /// ones are already sent.
    /// </summary>
    private async Task SendAsync(string title, string message)
    {
        foreach (SessionTarget target in _targetSessions)
            await ActiveSessionRecord.SendMessage(title ?? string.Empty, message, target.InstanceId, CancellationToken.None);
    }

    /// <summary>
    /// FormatCount(1, "instance", "instances") gives "1 instance"; 0 or 3 give "0 instances" and "3
    /// instances".
    /// </summary>
    private static string FormatCount(int count, string singular, string plural)
        => count == 1 ? $"1 {singular}" : $"{count} {plural}";

    /// <summary>
    /// Maps null, empty and whitespace-only text to null, otherwise trims.
    /// </summary>
    private static string Normalize(string value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private sealed class SessionTarget
    {
        public SessionTarget(string instanceId)
        {
            InstanceId = instanceId;
        }

        public string InstanceId { get; }
    }
}
