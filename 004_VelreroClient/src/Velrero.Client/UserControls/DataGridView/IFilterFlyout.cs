/*
 * Lets callers handle filter flyouts through one type. Its members match members Flyout already
 * has, so a Flyout subclass fulfils them, and it adds query access and Clean.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Velrero.Client.UserControls.DataGridView;

public interface IFilterFlyout
{
    XamlRoot XamlRoot { get; set; }
    void ShowAt(DependencyObject placementTarget, FlyoutShowOptions showOptions);
    string GetQuery();
    bool SetQuery(string query);
    void Clean();
    void Hide();
    bool IsOpen { get; }
    UIElement Content { get; set; }
}
