/*
 * Observable list of tabs whose change events make TabView resync.
 */
using System.Collections.ObjectModel;

namespace Velrero.Client.Controls
{
    public sealed class TabViewItemCollection : ObservableCollection<TabViewItem>
    {
    }
}
