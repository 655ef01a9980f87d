/*
 * Declares a window through its WindowInfo attribute as 400 by 520, centered, dark-themed, not
 * resizable and visible at startup; its layout comes from the XAML markup loaded by the
 * constructor.
 */
using Microsoft.UI.Xaml;
using Velrero.Client.Apps.Windows;
using Velrero.Client.AppWindows.DashboardWindow;
using Velrero.Client.Services;
using Velrero.Client.Utils.Classes;
using Velrero.Client.WebAPI;
using Velrero.Client.WebAPI.ApiQueries;
using Velrero.Data.Database;
using Velrero.Data.Records;
using Velrero.Data.Types;
using Velrero.Data.Types.Common;
using DataUser = Velrero.Data.Records.User.User;

namespace Velrero.Client.AppWindows.LoginWindow;

[WindowInfo(
    "Login",
    Width = 400, Height = 520,
    StartPosition = WindowStartPosition.Center,
    AppThemeMode = ElementTheme.Dark,
    IsResizable = false,
    IsVisibleOnStartUp = true)]
public sealed partial class LoginWindow : WindowEx
{
    public LoginWindow()
    {
        // Loads the XAML markup, so controls named there exist only after this call.
        InitializeComponent();
    }
}
