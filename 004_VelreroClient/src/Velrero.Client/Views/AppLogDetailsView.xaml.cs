/*
 * Shows where and to whom one application error happened, read-only, from an AppLoggerRecord. Load
 * by key fetches the record synchronously. If the fetch fails, a record holding only the key is
 * shown instead. _currentKey keeps the last requested key so that Reload fetches it again. Clear
 * loads an empty record and forgets the key. MarkChanged and MarkSaved both raise StateChanged,
 * and the Has, Can properties stay false.
 */
using Microsoft.UI.Xaml.Controls;
using Velrero.Data.Records;
using System;

namespace Velrero.Client.Views
{
    /// <summary>
    /// Where and to whom an application error happened (the selected <see cref="AppLoggerRecord"/>).
    /// </summary>
    public sealed partial class AppLogDetailsView : UserControl, IView
    {
        public event EventHandler StateChanged;

        /// <summary>
        /// The key Reload fetches again; null or blank makes Reload clear the view instead.
        /// </summary>
        private string? _currentKey;

        public AppLogDetailsView()
        {
            InitializeComponent();
        }

        public bool HasChanges => false;
        public bool CanSave => false;
        public bool CanEdit => false;

        public void Clear()
        {
            _currentKey = null;
            LoadValues(new AppLoggerRecord());
            MarkSaved();
        }

        public void Reload()
        {
            if (string.IsNullOrWhiteSpace(_currentKey))
            {
                Clear();
                return;
            }

            Load(_currentKey);
        }

        public void Load(string key)
        {
            // Blocks the calling thread until the database fetch completes.
            var result = AppLoggerRecord.Get(key).GetAwaiter().GetResult();
            // On failure, a record holding only ErrorId is shown, so the key stays visible while
            // the other fields are blank.
            Load(result.Success && result.Item != null ? result.Item : new AppLoggerRecord { ErrorId = key });
            // Set after Load(record), which had stored the record's own ErrorId, so Reload retries
            // the requested key even when the fetch failed.
            _currentKey = key;
        }

        public void Load(AppLoggerRecord log)
        {
            ArgumentNullException.ThrowIfNull(log);

            _currentKey = log.ErrorId;
            LoadValues(log);
            MarkSaved();
        }

        public void Save()
        {
            // Application errors are read only.
            MarkSaved();
        }

        public void MarkChanged()
        {
            // Both methods only raise StateChanged; the host re-reads HasChanges, CanSave and
            // CanEdit, which stay false.
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void MarkSaved()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void LoadValues(AppLoggerRecord log)
        {
            ErrorIdProperty.Value = log.ErrorId;
            // A record with the default time, as after Clear, shows an empty field rather than the
            // minimum date.
            OccurredAtProperty.Value = log.OccurredAt == default ? string.Empty : AppLoggerRecord.FormatOccurredAt(log.OccurredAt);
            LevelProperty.Value = log.Level;
            MessageProperty.Value = log.Message;
            ReportedMessageProperty.Value = log.ReportedMessage ?? string.Empty;
            SourceProperty.Value = log.Source;
            OperationProperty.Value = log.Operation;
            // Null when there is no ErrorId, so a cleared view shows no value instead of the
            // record's flag.
            IsUnhandledProperty.Value = string.IsNullOrEmpty(log.ErrorId) ? null : log.IsUnhandled;
            CurrentPageTitleProperty.Value = log.CurrentPageTitle ?? string.Empty;
            CurrentPageProperty.Value = log.CurrentPage ?? string.Empty;
            UserNameProperty.Value = log.UserName;
            MachineNameProperty.Value = log.MachineName;
            ApplicationNameProperty.Value = log.ApplicationName;
            AppVersionProperty.Value = log.AppVersion;
            InstanceIdProperty.Value = log.InstanceId;
            OsVersionProperty.Value = log.OsVersion;
        }
    }
}
