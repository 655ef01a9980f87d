/*
 * Declares two selection callback signatures, each passing the sender and the selected
 * TabPanelItem or TabViewItem directly, not an event-args object.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Velrero.Client.Animations;
using System.Runtime.CompilerServices;

namespace Velrero.Client.Controls
{
    public delegate void TabPanelItemSelectedEventHandler(object sender, TabPanelItem item);
    public delegate void TabViewItemSelectedEventHandler(object sender, TabViewItem item);
}
