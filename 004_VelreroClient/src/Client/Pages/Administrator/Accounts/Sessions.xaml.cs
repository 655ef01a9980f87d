/*
 * Lists active session records in an administrator grid and lets the user act on the selected
 * rows. Sessions load when the grid first loads and whenever it asks for a refresh, and the
 * _isLoading flag makes overlapping loads return at once. Selection changes switch the three
 * action buttons on or off together. The message button opens a dialog for every selected session.
 * Logout and close go through one confirm-then-send helper that first reduces the selection to one
 * session per instance id. Failed actions are logged and shown to the user with the logged
 * reference.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Client.Controls.DataGridView;
using Velrero.Client.Dialogs;
using Velrero.Client.Helpers;
using Velrero.Data.Records;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velrero.Client.Pages.Administrator.Accounts
{
    public sealed partial class Sessions : Page
    {
        /// <summary>
        /// Stays true while LoadSessionsAsync awaits, so a refresh that arrives mid-load is skipped
        /// rather than starting a second fetch.
        /// </summary>
        private bool _isLoading = false;

        public Sessions()
        {
            try
            {
                InitializeComponent();

                this.SendMessageButton.Click += SendMessageButton_Click;
                this.LogoutSelectedButton.Click += LogoutSelectedButton_Click;
                this.CloseSelectedButton.Click += CloseSelectedButton_Click;

                DataGrid.ItemsType = typeof(ActiveSessionRecord);
                DataGrid.Loaded += DataGrid_Loaded;
                DataGrid.RefreshRequested += DataGrid_RefreshRequested;
                DataGrid.OnChangeSelection += DataGrid_OnChangeSelection;
                // Called with no override, so the state is read from the grid's current selection.
                UpdateActionButtons();
            }
            catch (Exception ex)
            {
                // Construction failures are only logged, so the page still exists even if some
                // handlers were not attached.
                Logger.Error(ex, "Sessions", "Sessions.ctor");
            }
        }

        private async void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadSessionsAsync();
        }

        private void DataGrid_OnChangeSelection(object sender, DataGridView.DataGridStateChangedEventArgs e)
        {
            // Takes the count from the event instead of querying the grid again.
            UpdateActionButtons(e.SelectedRowsCount > 0);
        }

        private async void DataGrid_RefreshRequested(object sender, EventArgs e)
        {
            await LoadSessionsAsync();
        }

        private async void SendMessageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedSessions = GetSelectedSessions();
                if (selectedSessions.Count == 0)
                    return;

                var dialog = SendSessionsMessageDialog.CreateForSessions(selectedSessions);
                dialog.XamlRoot = this.Content.XamlRoot;

                // The dialog result is discarded, and the page does nothing after it closes.
                _ = await dialog.ShowAsync();
            }
            catch (Exception ex)
            {
                string reference = Logger.Error(ex, nameof(Sessions), nameof(SendMessageButton_Click));
                await MessageDialog.ShowMessageAsync(this, "Error", Logger.BuildUserMessage(reference));
            }
        }

        private async void LogoutSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            // The lambda returns the send task so the helper can await each instance in turn.
            await SendToSelectedInstancesAsync(
                "Logout",
                "Do you want to log out the selected instances?",
                "Logout",
                session =>
                {
                    return session.SendLogout();
                });
        }

        private async void CloseSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            await SendToSelectedInstancesAsync(
                "Close app",
                "Do you want to close the application in the selected instances?",
                "Close app",
                session =>
                {
                    return session.SendClose();
                });
        }

        private async Task LoadSessionsAsync()
        {
            // Guard against re-entry.
            if (_isLoading)
                return;

            _isLoading = true;

            try
            {
                DataGrid.RefreshButtonEnabled = false;
                DataGrid.LoadingRing = true;
                DataGrid.ItemsType = typeof(ActiveSessionRecord);

                var result = await ActiveSessionRecord.GetAll();
                // The result goes to the message dialog before binding, and result.Items is bound
                // once that call returns.
                await MessageDialog.ShowMessageAsync(this, result);

                DataGrid.ItemsSource = result.Items;
                // The new item source may change the selection, so the button state is read again
                // from the grid.
                UpdateActionButtons();
            }
            finally
            {
                // Restores the grid controls and clears the flag even when the fetch or the dialog
                // throws.
                DataGrid.LoadingRing = false;
                DataGrid.RefreshButtonEnabled = true;

                _isLoading = false;
            }
        }

        private void UpdateActionButtons(bool? hasSelectionOverride = null)
        {
            // The selection event supplies the count directly, and other callers fall back to
            // querying the grid.
            bool hasSelection = hasSelectionOverride ?? GetSelectedSessions().Count > 0;

            SendMessageButton.IsEnabled = hasSelection;
            LogoutSelectedButton.IsEnabled = hasSelection;
            CloseSelectedButton.IsEnabled = hasSelection;
        }

        private List<ActiveSessionRecord> GetSelectedSessions()
        {
            return DataGrid.GetSelectedItems<ActiveSessionRecord>();
        }

        private List<ActiveSessionRecord> GetSelectedInstances()
        {
            var selectedSessions = GetSelectedSessions();
            var instances = new List<ActiveSessionRecord>();
            // Case-insensitive, so "ABC" and "abc" count as one instance.
            var seenInstanceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var session in selectedSessions)
            {
                var instanceId = session.GetRequiredInstanceId();
                // Sessions without an instance id cannot be targeted and are dropped.
                if (string.IsNullOrWhiteSpace(instanceId))
                    continue;

                // Keeps only the first session for each instance, so selected ids A, a and B yield
                // two entries, A and B.
                if (seenInstanceIds.Add(instanceId))
                    instances.Add(session);
            }

            return instances;
        }

        private async Task SendToSelectedInstancesAsync(
            string dialogTitle,
            string question,
            string buttonText,
            Func<ActiveSessionRecord, Task> action)
        {
            try
            {
                var selectedInstances = GetSelectedInstances();
                // Reached when no selected session has a usable instance id.
                if (selectedInstances.Count == 0)
                {
                    await MessageDialog.ShowMessageAsync(
                        this,
                        "No valid instances",
                        "None of the selected sessions has an instance identifier.");
                    return;
                }

                var dialog = new ContentDialog
                {
                    XamlRoot = this.Content.XamlRoot,
                    Title = dialogTitle,
                    Content = $"{question} Number of instances: {selectedInstances.Count}.",
                    PrimaryButtonText = buttonText,
                    CloseButtonText = "Cancel",
                    DefaultButton = ContentDialogButton.Primary
                };

                var result = await dialog.ShowAsync();
                // Cancel or any other dismissal sends nothing.
                if (result != ContentDialogResult.Primary)
                    return;

                // Sends run one after another, and an exception stops the loop, so instances
                // earlier in the list have already received the action.
                foreach (var instance in selectedInstances)
                {
                    await action(instance);
                }
            }
            catch (Exception ex)
            {
                string reference = Logger.Error(ex, nameof(Sessions), nameof(SendToSelectedInstancesAsync));
                await MessageDialog.ShowMessageAsync(this, "Error", Logger.BuildUserMessage(reference));
            }
        }
    }
}
