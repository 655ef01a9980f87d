/*
 * A Flyout that fulfils IFilterFlyout, building its content from XAML in the constructor. GetQuery
 * always returns an empty string, while Clean and the text box focus handlers have empty bodies.
 */
using FluentIcons.Common;
using FluentIcons.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinUIBugFixes;

namespace Velrero.Client.UserControls.DataGridView;

/// <summary>
/// XamlRoot ctor issue(attach): https://github.com/microsoft/microsoft-ui-xaml/issues/7529
/// </summary>
public sealed partial class FilterFlyoutText : Flyout, IFilterFlyout
{
    public FilterFlyoutText()
    {
        InitializeComponent();
    }
    public string GetQuery()
    {
        return "";
    }
    /// <summary>
    /// Returns true for any query, including null, without storing it, so a later GetQuery still
    /// returns an empty string.
    /// </summary>
    public bool SetQuery(string query)
    {
        return true;
    }
    public void Clean()
    {

    }
    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
    
    }
    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
    }
}
