/*
 * A labelled text value held in four dependency properties. Unlike JsonProperty, Value has no
 * change callback, so its text is shown as set.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Velrero.Client.Controls;

/// <summary>
/// A labelled text value; the sibling of <see cref="BoolProperty"/>.
/// </summary>
public sealed partial class TextProperty : UserControl
{
    public TextProperty()
    {
        InitializeComponent();
    }

    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public GridLength HeaderWidth
    {
        get => (GridLength)GetValue(HeaderWidthProperty);
        set => SetValue(HeaderWidthProperty, value);
    }

    /// <summary>
    /// Registration defaults: an empty header and empty value, read-only, and a header column 150
    /// pixels wide.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(string), typeof(TextProperty), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(string), typeof(TextProperty), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(TextProperty), new PropertyMetadata(true));

    /// <summary>
    /// new GridLength(150) is a fixed pixel width, not a star width.
    /// </summary>
    public static readonly DependencyProperty HeaderWidthProperty =
        DependencyProperty.Register(nameof(HeaderWidth), typeof(GridLength), typeof(TextProperty), new PropertyMetadata(new GridLength(150)));
}
