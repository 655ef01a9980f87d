/*
 * Shows the exception type, exception text, exception data and context of one application error,
 * read-only. It has the same Load, Reload and Clear flow as AppLogDetailsView. A failed fetch
 * shows a wholly empty record, and all four fields fall back to empty strings when null.
 */
using Microsoft.UI.Xaml.Controls;
using Velrero.Data.Records;
using System;

namespace Velrero.Client.Views
{
    /// <summary>
    /// What went wrong in an application error: its exception, data and context (the selected <see cref="AppLoggerRecord"/>).
    /// </summary>
    public sealed partial class AppLogDiagnosticsView : UserControl, IView
    {
        public event EventHandler StateChanged;

        /// <summary>
        /// Holds the last requested key; Reload fetches it again, or clears the view when it is
        /// null or blank.
        /// </summary>
        private string? _currentKey;

        public AppLogDiagnosticsView()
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
            // On failure the record is fully empty, so Load(record) stores a null key until the
            // next line replaces it.
            Load(result.Success && result.Item != null ? result.Item : new AppLoggerRecord());
            // Set last, so Reload retries the requested key even after a failed fetch.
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
            // Both methods only raise StateChanged so the host re-reads HasChanges, CanSave and
            // CanEdit, which stay false.
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void MarkSaved()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void LoadValues(AppLoggerRecord log)
        {
            // A null text becomes an empty string so that no field keeps text from the previously
            // shown record.
            ExceptionTypeProperty.Value = log.ExceptionType ?? string.Empty;
            ExceptionProperty.Value = log.Exception ?? string.Empty;
            ExceptionDataProperty.Value = log.ExceptionData ?? string.Empty;
            ContextProperty.Value = log.Context ?? string.Empty;
        }
    }
}
