/*
 * Creates an account from first name, last name, account name and password when the primary button
 * is clicked. The dialog stays open until creation succeeds, and the new id is then available
 * through AccountId after the dialog closes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Client.Helpers;
using Velrero.Data.Records;
using System;
using static Velrero.Data.Database.DB;

namespace Velrero.Client.Dialogs;

public sealed partial class CreateNewAccountDialog : ContentDialog
{
    /// <summary>
    /// Stays -1 unless a create call succeeded, e.g. when the dialog is dismissed or every attempt
    /// failed.
    /// </summary>
    public long AccountId { get; private set; } = -1;

    public CreateNewAccountDialog()
    {
        InitializeComponent();
    }

    private async void CreateNewAccountDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        ContentDialogButtonClickDeferral deferral = args.GetDeferral();
        // Keeps the dialog open by default; only a successful result below allows it to close.
        args.Cancel = true;

        try
        {
            _Message.Text = string.Empty;
            IsPrimaryButtonEnabled = false;
            IsSecondaryButtonEnabled = false;

            SingleResult<int> result = await AccountRecord.Create(
                _FirstName.Text,
                _LastName.Text,
                _AccountName.Text,
                _Password.Password
            );

            if (result is not null && result.Success)
            {
                // The int id from the result is widened to long when stored.
                AccountId = result.Item;
                args.Cancel = false;
            }
            else
            {
                // A null result leaves the message empty, because the conditional access yields
                // null.
                _Message.Text = result?.ErrorMessage;
            }
        }
        catch (Exception exception)
        {
            string errorId = Logger.Error(exception, nameof(CreateNewAccountDialog), nameof(CreateNewAccountDialog_PrimaryButtonClick));
            _Message.Text = Logger.BuildUserMessage(errorId);
        }
        finally
        {
            // Runs on success, failure and exception alike, so the buttons are never left disabled
            // and the deferral is always completed.
            IsPrimaryButtonEnabled = true;
            IsSecondaryButtonEnabled = true;
            deferral.Complete();
        }
    }
}
