/*
 * Subclasses AppBarElementContainer without adding members, so it behaves exactly like its base
 * type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Velrero.Client.Controls
{
    public sealed class TabContent : AppBarElementContainer
    {
        public TabContent()
        {
        }
    }
}
