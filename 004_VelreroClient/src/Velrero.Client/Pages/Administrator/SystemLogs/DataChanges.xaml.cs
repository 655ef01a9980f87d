/*
 * Shows data change log records in a grid with a details pane and a payload view. Filter rules
 * from RootFilter become a SQL where clause and parameters for DataChangeRecord.GetAll. Filter
 * changes, grid refresh requests and the refresh button all go through LoadLogsAsync. Each load
 * replaces the shared cancellation source, so only the newest load updates the grid. Unloading
 * cancels the current load and clears the grid.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Client.Controls.DataGridView;
using Velrero.Client.Controls.Filters;
using Velrero.Client.Dialogs;
using Velrero.Client.Helpers;
using Velrero.Client.Views;
using Velrero.Data.Database;
using Velrero.Data.Records;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Velrero.Client.Controls.DataGridView.DataGridView;

namespace Velrero.Client.Pages.Administrator.SystemLogs
{
    public sealed partial class DataChanges : Page
    {
        /// <summary>
        /// Maximum number of rows requested from GetAll per load.
        /// </summary>
        private const int LogsLimit = 10000;

        /// <summary>
        /// Owned by the most recent load; replaced on each new load and disposed on unload.
        /// </summary>
        private CancellationTokenSource _loadLogsCts;
        /// <summary>
        /// Set on unload and cleared when a load starts, so results that arrive after the page
        /// unloads are dropped.
        /// </summary>
        private bool _isUnloaded;

        public DataChanges()
        {
            try
            {
                InitializeComponent();

                DetailsTabView.ItemType = typeof(DataChangeRecord);
                DataGrid.ItemsType = typeof(DataChangeRecord);
                RootFilter.SetColumns(BuildLogFilterColumns(), BuildDefaultFilters());
                RootFilter.FilterChanged += RootFilter_FilterChanged;
                Unloaded += DataChanges_Unloaded;
            }
            catch (Exception ex)
            {
                // Construction errors are logged, not rethrown, so the page can still appear with
                // some handlers not attached.
                Logger.Error(ex, nameof(DataChanges), nameof(DataChanges) + ".ctor");
            }
        }

        private async void DataGrid_RefreshRequested(object sender, EventArgs e)
        {
            await LoadLogsAsync();
        }

        private async void RootFilter_FilterChanged(object sender, EventArgs e)
        {
            // The filter can still raise changes after the page unloads; those must not start a
            // load.
            if (_isUnloaded)
                return;

            await LoadLogsAsync();
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadLogsAsync();
        }

        private async Task LoadLogsAsync()
        {
            _isUnloaded = false;

            // Cancelling the previous load's token makes that load discard its result when its
            // GetAll call returns, so an older, slower query cannot overwrite newer rows.
            _loadLogsCts?.Cancel();
            _loadLogsCts?.Dispose();
            _loadLogsCts = new CancellationTokenSource();

            var ct = _loadLogsCts.Token;

            SetRefreshButtonsEnabled(false);
            DataGrid.LoadingRing = true;
            DataGrid.ItemsType = typeof(DataChangeRecord);

            try
            {
                var filters = RootFilter.BuildSql();

                var result = await DataChangeRecord.GetAll(
                    LogsLimit,
                    filters.WhereSql,
                    filters.Parameters,
                    ct);

                // A superseded or unloaded load stops here; its finally block then leaves the
                // loading ring and buttons to the newer load or to the unload handler.
                if (ct.IsCancellationRequested || _isUnloaded)
                    return;

                // The result goes to the message dialog first, and the grid is only filled after
                // the dialog task completes.
                await MessageDialog.ShowMessageAsync(this, result);

                DataGrid.ItemsSource = result.Items;
                // The details pane is cleared because the previous selection may not be among the
                // new rows.
                DetailsTabView.Load(null);
            }
            finally
            {
                // Only the current load restores the UI. A cancelled load that did this would turn
                // off the loading ring while a newer query is still running.
                if (!ct.IsCancellationRequested && !_isUnloaded)
                {
                    DataGrid.LoadingRing = false;
                    SetRefreshButtonsEnabled(true);
                }
            }
        }

        private void DataGrid_OnChangeActiveRow(object sender, DataGridStateChangedEventArgs e)
        {
            if (e.Row is DataChangeRecord record)
            {
                DetailsTabView.Load(record);
                // The payload view is keyed by the record ID as text.
                LogPayloadView.Load(record.Id.ToString());
                return;
            }

            // Any row that is not a DataChangeRecord, including no selection, clears both panes.
            DetailsTabView.Load(null);
            LogPayloadView.Clear();
        }

        private void DataChanges_Unloaded(object sender, RoutedEventArgs e)
        {
            _isUnloaded = true;

            _loadLogsCts?.Cancel();
            _loadLogsCts?.Dispose();
            _loadLogsCts = null;

            DataGrid.LoadingRing = false;
            DataGrid.ItemsSource = null;
            DataGrid.ItemsType = null;
            DetailsTabView.Load(null);
        }

        private void SetRefreshButtonsEnabled(bool isEnabled)
        {
            DataGrid.RefreshButtonEnabled = isEnabled;
            RefreshDetailsButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Each entry holds a display label, a SQL column name and the value type used for
        /// filtering.
        /// </summary>
        private static IReadOnlyList<SqlFilterColumn> BuildLogFilterColumns()
        {
            return new List<SqlFilterColumn>
            {
                new("ID", "id", typeof(long)),
                new("Changed at", "changed_at_filter", typeof(DateTime)),
                new("Action", "action_type", typeof(string)),
                new("Account", "account_name", typeof(string)),
                new("Table", "table_name", typeof(string)),
                new("Key name", "key_name", typeof(string)),
                new("Key value", "key_value", typeof(string)),
                new("Before", "value_before_text", typeof(string)),
                new("After", "value_after_text", typeof(string)),
            };
        }

        /// <summary>
        /// The date default uses the local date at the moment the page is constructed, for example
        /// today's date with time 00:00. The account and table rules start with no value.
        /// </summary>
        private static IReadOnlyList<SqlFilterDefaultRule> BuildDefaultFilters()
        {
            return new List<SqlFilterDefaultRule>
            {
                new("changed_at_filter", SqlFilterComparison.Contains, DateTime.Now.Date, null),
                new("account_name", SqlFilterComparison.Contains, null, null),
                new("table_name", SqlFilterComparison.Contains, null, null),
            };
        }
    }
}
