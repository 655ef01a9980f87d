/*
 * A user control whose content comes from its XAML markup, loaded at construction.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace Velrero.Client.Controls;

public sealed partial class CheckListControl : UserControl
{
    public CheckListControl()
    {
        this.InitializeComponent();
    }
}
