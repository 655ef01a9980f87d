/*
 * Shows the stored before and after values of one change-log record, together with its key and
 * metadata, as read-only fields. Load fetches the record by key, waiting synchronously, and fills
 * every field. If the fetch fails or returns no item, it blanks them all and shows just the key.
 * The stored key lets Reload refetch, while Clear forgets it. CanEdit is fixed to false, so
 * CanSave stays false and Save only resets the flag. Each Load, Clear and Save finishes with
 * MarkSaved, raising StateChanged.
 */
using Microsoft.UI.Xaml.Controls;
using Velrero.Client;
using Velrero.Client.Controls;
using System;

namespace Velrero.Client.Views
{
    /// <summary>
    /// Сравнение старого и нового значений записи журнала изменений.
    /// </summary>
    public sealed partial class DataChangeValuesView : UserControl, IView
    {
        public event EventHandler StateChanged;

        /// <summary>
        /// Set by Load and cleared by Clear; Reload decides between refetching and clearing by
        /// checking this key.
        /// </summary>
        private string _currentKey;
        private bool _hasChanges;

        public DataChangeValuesView()
        {
            InitializeComponent();
            ClearValues();
        }

        public bool HasChanges => _hasChanges;
        public bool CanSave => CanEdit && HasChanges;
        /// <summary>
        /// Being false makes CanSave false whatever HasChanges holds.
        /// </summary>
        public bool CanEdit => false;

        public void Clear()
        {
            _currentKey = null;
            ClearValues();
            MarkSaved();
        }

        public void Reload()
        {
            if (string.IsNullOrWhiteSpace(_currentKey))
            {
                Clear();
                return;
            }

            // Refetches the record, so the fields show its current stored state rather than what
            // was loaded before.
            Load(_currentKey);
        }

        public void Load(string key)
        {
            _currentKey = key;

            // GetAwaiter().GetResult() waits on the calling thread; a failed result and a null
            // item both lead to the empty-fields branch.
            var result = Velrero.Data.Records.DataChangeRecord.Get(key).GetAwaiter().GetResult();

            if (result.Success && result.Item != null)
            {
                LoadValues(result.Item);
            }
            else
            {
                ClearValues();
                IdProperty.Value = key;
            }

            MarkSaved();
        }

        public void Save()
        {
            // Журнал изменений пользовательских данных доступен только для чтения.
            MarkSaved();
        }

        /// <summary>
        /// Raises StateChanged even when the flag was already set, so listeners can re-read
        /// HasChanges and CanSave.
        /// </summary>
        public void MarkChanged()
        {
            _hasChanges = true;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void MarkSaved()
        {
            _hasChanges = false;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void LoadValues(Velrero.Data.Records.DataChangeRecord log)
        {
            IdProperty.Value = log.Id.ToString();
            ChangedAtProperty.Value = Velrero.Data.Records.DataChangeRecord.FormatChangedAt(log.ChangedAt);
            ActionTypeProperty.Value = log.ActionType;
            AccountNameProperty.Value = log.AccountName;
            TableNameProperty.Value = log.TableName;
            KeyNameProperty.Value = Text(log.KeyName);
            KeyValueProperty.Value = Text(log.KeyValue);
            // Before and after values may be null or non-string; Text turns null into empty text
            // and converts anything else to its string form.
            ValueBeforeProperty.Value = Text(log.ValueBefore);
            ValueAfterProperty.Value = Text(log.ValueAfter);
        }

        private void ClearValues()
        {
            IdProperty.Value = string.Empty;
            ChangedAtProperty.Value = string.Empty;
            ActionTypeProperty.Value = string.Empty;
            AccountNameProperty.Value = string.Empty;
            TableNameProperty.Value = string.Empty;
            KeyNameProperty.Value = string.Empty;
            KeyValueProperty.Value = string.Empty;
            ValueBeforeProperty.Value = string.Empty;
            ValueAfterProperty.Value = string.Empty;
        }

        private static string Text(object value) => Convert.ToString(value) ?? string.Empty;
    }
}
