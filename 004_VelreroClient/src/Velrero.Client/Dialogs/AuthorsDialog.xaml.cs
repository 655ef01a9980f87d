/*
 * Shows a dialog whose content and buttons come entirely from its XAML markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace Velrero.Client.Dialogs
{
    public sealed partial class AuthorsDialog : ContentDialog
    {
        public AuthorsDialog()
        {
            InitializeComponent();
        }
    }
}
