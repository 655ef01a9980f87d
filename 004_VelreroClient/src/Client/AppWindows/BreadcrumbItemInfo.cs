/*
 * Pairs a breadcrumb title with the NavigationViewItem it stands for.
 */
using Microsoft.UI.Xaml.Controls;

namespace Velrero.Client.AppWindows;

internal sealed class BreadcrumbItemInfo(string title, NavigationViewItem navigationItem)
{
    public string Title { get; } = title;
    public NavigationViewItem NavigationItem { get; } = navigationItem;

    /// <summary>
    /// Controls that display items through ToString show the title.
    /// </summary>
    public override string ToString() => Title;
}
