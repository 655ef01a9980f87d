using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Velrero.Client.Controls;

/// <summary>
/// A tool bar button: its Content, with the image at <see cref="IconSource"/> (an ms-appx URI) before it when set.
/// </summary>
public sealed partial class ToolBarButton : Button
{
    public ToolBarButton()
    {
        Loaded += (_, _) => ApplyIcon();
    }

    public string IconSource { get; set; } = string.Empty;

    private void ApplyIcon()
    {
        if (string.IsNullOrWhiteSpace(IconSource) || Content is StackPanel)
        {
            return;
        }

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        panel.Children.Add(new Image { Width = 16, Height = 16, Source = new SvgImageSource(new Uri(IconSource)) });
        if (Content is not null)
        {
            panel.Children.Add(new TextBlock { Text = Content.ToString(), VerticalAlignment = VerticalAlignment.Center });
        }

        Content = panel;
    }
}
