/*
 * Loads up to 1000 service records matching the conditions built in RootFilter into a data grid,
 * and shows the active row in a details view. Filter changes, the grid's refresh request and the
 * refresh button all call LoadServicesAsync. That method turns the filter into a WHERE clause with
 * parameters, queries ServiceRecord.GetAll and fills the grid. The cancellation source and the
 * unloaded flag are shared with the Unloaded handler: each load cancels the one before it, and
 * unloading cancels the running load and empties the page.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Velrero.Client.Controls;
using Velrero.Client.Controls.DataGridView;
using Velrero.Client.Controls.Filters;
using Velrero.Client.Dialogs;
using Velrero.Client.Helpers;
using Velrero.Client.Views;
using Velrero.Data.Records;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Velrero.Client.Pages.Administrator.System
{
    public sealed partial class Services : Page
    {
        /// <summary>
        /// Row cap passed to GetAll on every load, so a filter matching more services still shows
        /// at most 1000 rows.
        /// </summary>
        private const int ServicesLimit = 1000;

        /// <summary>
        /// Belongs to the newest load only; it is replaced at the start of each load and set to
        /// null on unload.
        /// </summary>
        private CancellationTokenSource? _loadServicesCts;
        /// <summary>
        /// Set on unload so that a load finishing afterwards leaves the grid alone; each new load
        /// clears it again.
        /// </summary>
        private bool _isUnloaded;

        public Services()
        {
            // Any exception during setup is logged and swallowed, so the page is still created but
            // may lack its filter columns or handlers.
            try
            {
                InitializeComponent();
                DetailsTabView.ItemType = typeof(ServiceRecord);
                DataGrid.ItemsType = typeof(ServiceRecord);

                RootFilter.SetColumns(
                    BuildServiceFilterColumns(),
                    BuildDefaultFilters());

                // Attached after SetColumns, so no FilterChanged raised while the columns and
                // defaults are applied can reach this handler.
                RootFilter.FilterChanged += RootFilter_FilterChanged;
                Unloaded += Services_Unloaded;
            }
            catch (Exception ex)
            {
                Logger.Error(
                    ex,
                    nameof(Services),
                    nameof(Services) + ".ctor");
            }
        }

        private async void DataGrid_RefreshRequested(object sender, EventArgs e)
        {
            await LoadServicesAsync();
        }

        private async void RootFilter_FilterChanged(object? sender, EventArgs e)
        {
            // Only filter changes are ignored after unload; both refresh paths call the loader
            // directly, and the loader clears the flag.
            if (_isUnloaded)
            {
                return;
            }

            await LoadServicesAsync();
        }

        private async void RefreshButton_Click(object? sender, RoutedEventArgs e)
        {
            await LoadServicesAsync();
        }

        private async Task LoadServicesAsync()
        {
            _isUnloaded = false;

            // Cancelling the previous source makes an older load still awaiting GetAll find its
            // token cancelled and return, so rows from an earlier filter cannot replace newer
            // ones.
            _loadServicesCts?.Cancel();
            _loadServicesCts?.Dispose();
            _loadServicesCts = new CancellationTokenSource();

            CancellationToken ct = _loadServicesCts.Token;

            SetRefreshButtonsEnabled(false);

            DataGrid.LoadingRing = true;
            // Set again on every load because the Unloaded handler sets ItemsType to null.
            DataGrid.ItemsType = typeof(ServiceRecord);

            try
            {
                SqlFilterResult filter = RootFilter.BuildSql();

                Velrero.Data.Database.DB.Result<ServiceRecord> result =
                    await ServiceRecord.GetAll(
                        ServicesLimit,
                        filter.WhereSql,
                        filter.Parameters,
                        ct);

                // A newer load or an unload happened during the query, so the grid is left to
                // whichever is current.
                if (ct.IsCancellationRequested || _isUnloaded)
                {
                    return;
                }

                // The dialog helper receives the whole result and is awaited before the rows are
                // shown.
                await MessageDialog.ShowMessageAsync(this, result);

                DataGrid.ItemsSource = result.Items;

                // The old selection's details no longer match the new rows.
                DetailsView.Clear();
            }
            finally
            {
                // Only the current load re-enables the controls; a superseded load leaves them to
                // the newer one, which disabled them itself. An exception from the query or dialog
                // still passes through here and then reaches the calling handler.
                if (!ct.IsCancellationRequested && !_isUnloaded)
                {
                    DataGrid.LoadingRing = false;
                    SetRefreshButtonsEnabled(true);
                }
            }
        }

        /// <summary>
        /// A null row or a row of another type clears the details instead of loading them.
        /// </summary>
        private void DataGrid_OnChangeActiveRow(
            object? sender,
            DataGridView.DataGridStateChangedEventArgs e)
        {
            if (e.Row is ServiceRecord record)
            {
                DetailsView.Load(record);
                return;
            }

            DetailsView.Clear();
        }

        private void Services_Unloaded(object sender, RoutedEventArgs e)
        {
            _isUnloaded = true;

            _loadServicesCts?.Cancel();
            _loadServicesCts?.Dispose();
            _loadServicesCts = null;

            DataGrid.LoadingRing = false;
            DataGrid.ItemsSource = null;
            DataGrid.ItemsType = null;

            DetailsView.Clear();
        }

        /// <summary>
        /// Keeps the grid's own refresh and the details refresh button in the same state.
        /// </summary>
        private void SetRefreshButtonsEnabled(bool isEnabled)
        {
            DataGrid.RefreshButtonEnabled = isEnabled;
            RefreshDetailsButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Each entry pairs a caption with a database column and the value type the filter uses;
        /// Started, for example, filters the started column as a bool.
        /// </summary>
        private static IReadOnlyList<SqlFilterColumn> BuildServiceFilterColumns()
        {
            return new[]
            {
                new SqlFilterColumn(
                    "Caption",
                    "caption",
                    typeof(string)),

                new SqlFilterColumn(
                    "Description",
                    "description",
                    typeof(string)),

                new SqlFilterColumn(
                    "Name",
                    "name",
                    typeof(string)),

                new SqlFilterColumn(
                    "Status",
                    "status",
                    typeof(string)),

                new SqlFilterColumn(
                    "Started",
                    "started",
                    typeof(bool)),

                new SqlFilterColumn(
                    "Start mode",
                    "start_mode",
                    typeof(string)),

                new SqlFilterColumn(
                    "Can pause",
                    "accept_pause",
                    typeof(bool)),

                new SqlFilterColumn(
                    "Can stop",
                    "accept_stop",
                    typeof(bool)),

                new SqlFilterColumn(
                    "Display name",
                    "display_name",
                    typeof(string)),

                new SqlFilterColumn(
                    "Error control",
                    "error_control",
                    typeof(string)),

                new SqlFilterColumn(
                    "Exit code",
                    "exit_code",
                    typeof(int)),

                new SqlFilterColumn(
                    "Path",
                    "path_name",
                    typeof(string)),

                new SqlFilterColumn(
                    "Service exit code",
                    "service_specific_exit_code",
                    typeof(int)),

                new SqlFilterColumn(
                    "Start account",
                    "start_name",
                    typeof(string)),

                new SqlFilterColumn(
                    "State",
                    "state",
                    typeof(string)),

                new SqlFilterColumn(
                    "Delayed auto start",
                    "delayed_auto_start",
                    typeof(bool)),

                new SqlFilterColumn(
                    "Process ID",
                    "process_id",
                    typeof(int)),
            };
        }

        private static IReadOnlyList<SqlFilterDefaultRule> BuildDefaultFilters() =>
            new[]
            {
                new SqlFilterDefaultRule(
                    "name",
                    SqlFilterComparison.Contains),

                new SqlFilterDefaultRule(
                    "display_name",
                    SqlFilterComparison.Contains),

                new SqlFilterDefaultRule(
                    "status",
                    SqlFilterComparison.Contains),
            };
    }
}
