/*
 * Collects a new password in a dialog and applies it either to the signed-in account or to an
 * account known only by its name. One of the two factory methods, or a Configure call after
 * construction, sets the mode, account and name, and each of these refreshes the description text.
 * When the primary button is clicked, the handler keeps the dialog open with a deferral, rejects
 * an empty password and runs the change through an AccountRecord. The dialog closes only on
 * success; otherwise the error text appears in the message area.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Client.Helpers;
using Velrero.Data.Database;
using Velrero.Data.Records;
using System;
using System.Threading.Tasks;
using static Velrero.Data.Database.DB;

namespace Velrero.Client.Dialogs;

public sealed partial class ChangePasswordDialog : ContentDialog
{
    /// <summary>
    /// With the default mode and no account name, a dialog built with the plain constructor and
    /// never configured answers a submit with "Password change is not configured."
    /// </summary>
    private ChangePasswordMode _mode = ChangePasswordMode.SelectedAccount;
    private AccountRecord? _currentAccount;
    private string? _accountName;

    public ChangePasswordDialog()
    {
        InitializeComponent();
        UpdateDescription();
    }

    public string Password => PasswordBox.Password;

    public static ChangePasswordDialog CreateForAccount(string? accountName)
    {
        ChangePasswordDialog dialog = new();
        dialog.ConfigureForAccount(accountName);
        return dialog;
    }

    public static ChangePasswordDialog CreateForCurrentAccount(AccountRecord account)
    {
        ChangePasswordDialog dialog = new();
        dialog.ConfigureForCurrentAccount(account);
        return dialog;
    }

    public void ConfigureForAccount(string? accountName)
    {
        _mode = ChangePasswordMode.SelectedAccount;
        // Clears any earlier current account, so a dialog that is reconfigured cannot keep using
        // the previous record.
        _currentAccount = null;
        _accountName = accountName;
        UpdateDescription();
    }

    public void ConfigureForCurrentAccount(AccountRecord account)
    {
        _mode = ChangePasswordMode.CurrentAccount;
        _currentAccount = account;
        _accountName = account.AccountName;
        UpdateDescription();
    }

    private void UpdateDescription()
    {
        // Clears any earlier error, so switching the configuration also removes a stale message.
        _Message.Text = string.Empty;
        _Description.Text = _mode == ChangePasswordMode.CurrentAccount
            ? "Enter a new password for your account."
            : string.IsNullOrWhiteSpace(_accountName)
            ? "Enter a new password for this account."
            : $"Enter a new password for account '{_accountName}'.";
    }

    private async void ChangePasswordDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        ContentDialogButtonClickDeferral deferral = args.GetDeferral();
        // Cancel is set first so that every early return or exception keeps the dialog open; only
        // a successful result sets it back to false.
        args.Cancel = true;

        try
        {
            _Message.Text = string.Empty;
            // Both buttons stay disabled while the change runs, so no second click can start
            // another request; the finally block enables them again on every path.
            IsPrimaryButtonEnabled = false;
            IsSecondaryButtonEnabled = false;

            // Only an empty string is rejected here; a password made of spaces is passed on to the
            // account record.
            if (string.IsNullOrEmpty(Password))
            {
                _Message.Text = "Password cannot be empty.";
                return;
            }

            SingleResult<bool> result = await ChangePasswordAsync();

            if (result.Success)
            {
                args.Cancel = false;
            }
            else
            {
                _Message.Text = result.ErrorMessage ?? "Password change failed.";
            }
        }
        catch (Exception exception)
        {
            string errorId = Logger.Error(exception, nameof(ChangePasswordDialog), nameof(ChangePasswordDialog_PrimaryButtonClick));
            _Message.Text = Logger.BuildUserMessage(errorId);
        }
        finally
        {
            IsPrimaryButtonEnabled = true;
            IsSecondaryButtonEnabled = true;
            deferral.Complete();
        }
    }

    private Task<SingleResult<bool>> ChangePasswordAsync()
    {
        // CurrentAccount mode with a null account skips both branches and ends in the "not
        // configured" failure rather than throwing.
        if (_mode == ChangePasswordMode.CurrentAccount && _currentAccount is not null)
        {
            return _currentAccount.ChangeCurrentPassword(Password);
        }

        if (_mode == ChangePasswordMode.SelectedAccount &&
            !string.IsNullOrWhiteSpace(_accountName))
        {
            // Builds a temporary record that holds only the account name and calls ChangePassword
            // on it.
            return new AccountRecord { AccountName = _accountName }.ChangePassword(Password);
        }

        SingleResult<bool> result = new()
        {
            Success = false,
            ErrorMessage = "Password change is not configured."
        };

        // Wraps the failure in a completed task so the caller can await every branch the same way.
        return Task.FromResult(result);
    }

    private enum ChangePasswordMode
    {
        SelectedAccount,
        CurrentAccount
    }
}
