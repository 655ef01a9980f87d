/*
 * Creates a group from a name and a description when the primary button is clicked. The dialog
 * stays open until creation succeeds, and the new id is then available through GroupId after the
 * dialog closes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Client.Helpers;
using Velrero.Data.Records;
using System;
using static Velrero.Data.Database.DB;

namespace Velrero.Client.Dialogs;

public sealed partial class CreateNewGroupDialog : ContentDialog
{
    /// <summary>
    /// Stays -1 unless a create call succeeded, e.g. when the dialog is dismissed or every attempt
    /// failed.
    /// </summary>
    public long GroupId { get; private set; } = -1;

    public CreateNewGroupDialog()
    {
        InitializeComponent();
    }

    private async void CreateNewGroupDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        ContentDialogButtonClickDeferral deferral = args.GetDeferral();
        args.Cancel = true; // Prevent dialog from closing until result is obtained

        try
        {
            _Message.Text = string.Empty;
            IsPrimaryButtonEnabled = false;
            IsSecondaryButtonEnabled = false;

            // The text fields are passed as typed, with no trimming or empty check in this dialog.
            SingleResult<int> group = await GroupRecord.Create(_GroupName.Text, _Description.Text);

            if (group is not null && group.Success)
            {
                GroupId = group.Item;
                args.Cancel = false; // Allow dialog to close on success
            }
            else
            {
                // A null result leaves the message empty, because the conditional access yields
                // null.
                _Message.Text = group?.ErrorMessage;
            }
        }
        catch (Exception exception)
        {
            string errorId = Logger.Error(exception, nameof(CreateNewGroupDialog), nameof(CreateNewGroupDialog_PrimaryButtonClick));
            _Message.Text = Logger.BuildUserMessage(errorId);
        }
        finally
        {
            // Runs on every path, so the buttons come back and the deferral is completed even
            // after an exception.
            IsPrimaryButtonEnabled = true;
            IsSecondaryButtonEnabled = true;
            deferral.Complete();
        }
    }
}
