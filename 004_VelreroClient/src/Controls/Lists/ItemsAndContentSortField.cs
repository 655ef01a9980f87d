/*
 * Names six sort fields, Title through IsEnabled, numbered implicitly in declaration order.
 */
using System.ComponentModel;
using WinUI.TableView;   // TableView
using CommunityToolkit.WinUI.Controls;  // StackLayout

namespace Velrero.Client.Layouts
{
    public enum ItemsAndContentSortField
    {
        Title,
        Subtitle,
        Description,
        Key,
        Id,
        IsEnabled
    }
}
