/*
 * Loads up to 10,000 application error log records into a data grid, using conditions built in
 * RootFilter. The active row is shown in three detail views. Every refresh path and every filter
 * change runs LoadLogsAsync, which builds a parameterised WHERE clause, calls
 * AppLoggerRecord.GetAll and fills the grid. The load cancellation source and the unloaded flag
 * are shared with the Unloaded handler. Each new load cancels the previous one, so only the latest
 * result reaches the grid, and unloading cancels whatever is still running.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Velrero.Client.Controls;
using Velrero.Client.Controls.DataGridView;
using Velrero.Client.Controls.Filters;
using Velrero.Client.Dialogs;
using Velrero.Client.Views;
using Velrero.Data.Records;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velrero.Client.Pages.Administrator.SystemLogs
{
    public sealed partial class ApplicationErrors : Page
    {
        /// <summary>
        /// Maximum rows requested per load, regardless of how many records match the filter.
        /// </summary>
        private const int LogsLimit = 10_000;

        private CancellationTokenSource? _loadLogsCts;
        private bool _isUnloaded;

        /// <summary>
        /// ItemsType for the grid is not set here; it is set in LoadLogsAsync before each query.
        /// </summary>
        public ApplicationErrors()
        {
            try
            {
                InitializeComponent();
                DetailsTabView.ItemType = typeof(AppLoggerRecord);

                RootFilter.SetColumns(
                    BuildLogFilterColumns(),
                    BuildDefaultFilters());

                // Subscribed only after the columns and default rules are in place, so applying
                // them cannot start a load through this handler.
                RootFilter.FilterChanged += RootFilter_FilterChanged;
                Unloaded += ApplicationErrors_Unloaded;
            }
            catch (Exception ex)
            {
                // Errors during construction are logged and swallowed, so the page still appears,
                // possibly without filter columns or event handlers.
                Helpers.Logger.Error(
                    ex,
                    nameof(ApplicationErrors),
                    nameof(ApplicationErrors) + ".ctor");
            }
        }

        private async void DataGrid_RefreshRequested(object sender, EventArgs e)
        {
            await LoadLogsAsync();
        }

        private async void RootFilter_FilterChanged(object? sender, EventArgs e)
        {
            // The refresh paths lack this check, and the loader resets the flag, so they can still
            // load after an unload.
            if (_isUnloaded)
            {
                return;
            }

            await LoadLogsAsync();
        }

        private async void RefreshButton_Click(object? sender, RoutedEventArgs e)
        {
            await LoadLogsAsync();
        }

        private async Task LoadLogsAsync()
        {
            // A load started after an unload clears the flag here, since only the Unloaded handler
            // sets it.
            _isUnloaded = false;

            // Cancelling first makes any earlier load still awaiting GetAll see its token
            // cancelled and return, leaving the grid to this one.
            _loadLogsCts?.Cancel();
            _loadLogsCts?.Dispose();
            _loadLogsCts = new CancellationTokenSource();

            CancellationToken ct = _loadLogsCts.Token;

            SetRefreshButtonsEnabled(false);

            DataGrid.LoadingRing = true;
            // The Unloaded handler nulls ItemsType, so it is restored before each query.
            DataGrid.ItemsType = typeof(AppLoggerRecord);

            try
            {
                SqlFilterResult filter = RootFilter.BuildSql();

                Velrero.Data.Database.DB.Result<AppLoggerRecord> result =
                    await AppLoggerRecord.GetAll(
                        LogsLimit,
                        filter.WhereSql,
                        filter.Parameters,
                        ct);

                // Skips the dialog and grid update when this load was superseded or the page
                // unloaded during the query.
                if (ct.IsCancellationRequested || _isUnloaded)
                {
                    return;
                }

                // The result goes to the dialog helper and is awaited before the grid is filled.
                await MessageDialog.ShowMessageAsync(this, result);

                DataGrid.ItemsSource = result.Items;

                // Loading null into the tab view clears it, since no row of the new result is
                // active yet.
                DetailsTabView.Load(null);
            }
            finally
            {
                // A superseded load skips this so it does not re-enable controls that the newer
                // load has disabled. Exceptions from the query or dialog still pass through this
                // block before reaching the caller.
                if (!ct.IsCancellationRequested && !_isUnloaded)
                {
                    DataGrid.LoadingRing = false;
                    SetRefreshButtonsEnabled(true);
                }
            }
        }

        /// <summary>
        /// A matching record is loaded into all three views. Any other row, including none, clears
        /// them, with the tab view cleared by loading null.
        /// </summary>
        private void DataGrid_OnChangeActiveRow(
            object? sender,
            DataGridView.DataGridStateChangedEventArgs e)
        {
            if (e.Row is AppLoggerRecord record)
            {
                DetailsTabView.Load(record);
                LogDetailsView.Load(record);
                LogDiagnosticsView.Load(record);
                return;
            }

            DetailsTabView.Load(null);
            LogDetailsView.Clear();
            LogDiagnosticsView.Clear();
        }

        /// <summary>
        /// Cancels and disposes the running load's source, then unbinds the grid. Of the three
        /// detail views, only the tab view is cleared; the details and diagnostics views keep their
        /// last record.
        /// </summary>
        private void ApplicationErrors_Unloaded(object sender, RoutedEventArgs e)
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

        /// <summary>
        /// The grid's refresh and the details refresh button are always enabled or disabled
        /// together.
        /// </summary>
        private void SetRefreshButtonsEnabled(bool isEnabled)
        {
            DataGrid.RefreshButtonEnabled = isEnabled;
            RefreshDetailsButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Each entry gives a caption, the database column it filters and the value type of that
        /// column. For example, Occurred at filters occurred_at as a DateTime, and Unhandled
        /// filters is_unhandled as a bool.
        /// </summary>
        private static IReadOnlyList<SqlFilterColumn> BuildLogFilterColumns()
        {
            return new[]
            {
                new SqlFilterColumn(
                    "Error ID",
                    "error_id",
                    typeof(string)),

                new SqlFilterColumn(
                    "Occurred at",
                    "occurred_at",
                    typeof(DateTime)),

                new SqlFilterColumn(
                    "Level",
                    "level",
                    typeof(string)),

                new SqlFilterColumn(
                    "Application",
                    "application_name",
                    typeof(string)),

                new SqlFilterColumn(
                    "Version",
                    "app_version",
                    typeof(string)),

                new SqlFilterColumn(
                    "Instance",
                    "instance_id",
                    typeof(string)),

                new SqlFilterColumn(
                    "User",
                    "user_name",
                    typeof(string)),

                new SqlFilterColumn(
                    "Machine",
                    "machine_name",
                    typeof(string)),

                new SqlFilterColumn(
                    "OS version",
                    "os_version",
                    typeof(string)),

                new SqlFilterColumn(
                    "Page title",
                    "current_page_title",
                    typeof(string)),

                new SqlFilterColumn(
                    "Page",
                    "current_page",
                    typeof(string)),

                new SqlFilterColumn(
                    "Source",
                    "source",
                    typeof(string)),

                new SqlFilterColumn(
                    "Operation",
                    "operation",
                    typeof(string)),

                new SqlFilterColumn(
                    "Unhandled",
                    "is_unhandled",
                    typeof(bool)),

                new SqlFilterColumn(
                    "Message",
                    "message",
                    typeof(string)),

                new SqlFilterColumn(
                    "Reported message",
                    "reported_message",
                    typeof(string)),

                new SqlFilterColumn(
                    "Exception type",
                    "exception_type",
                    typeof(string)),

                new SqlFilterColumn(
                    "Exception",
                    "exception_text",
                    typeof(string)),

                new SqlFilterColumn(
                    "Context",
                    "context",
                    typeof(string)),

                new SqlFilterColumn(
                    "Exception data",
                    "exception_data",
                    typeof(string)),
            };
        }

        /// <summary>
        /// DateTime.Now.Date is read when the constructor builds these defaults. A page created at
        /// 15:40 therefore starts with that day's date at 00:00 local time in its occurred_at rule.
        /// The user_name and machine_name rules start with a Contains comparison and no value.
        /// </summary>
        private static IReadOnlyList<SqlFilterDefaultRule> BuildDefaultFilters() =>
            new[]
            {
                new SqlFilterDefaultRule(
                    "occurred_at",
                    SqlFilterComparison.Contains,
                    DateTime.Now.Date),

                new SqlFilterDefaultRule(
                    "user_name",
                    SqlFilterComparison.Contains),

                new SqlFilterDefaultRule(
                    "machine_name",
                    SqlFilterComparison.Contains),
            };
    }
}
