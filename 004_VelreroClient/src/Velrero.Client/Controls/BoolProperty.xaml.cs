/*
 * Shows a nullable boolean value with a header, text and header column width, all held as
 * dependency properties. IsReadOnly is the only property with a change callback. That callback and
 * the constructor both go through UpdateReadOnlyState, which disables ValueCheckBox while the
 * control is read-only and enables it otherwise.
 */
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Velrero.Client.Controls;

public sealed partial class BoolProperty : UserControl
{
    public BoolProperty()
    {
        InitializeComponent();
        // This must run after InitializeComponent, because ValueCheckBox exists only from then on.
        // The change callback does not fire for the default false, so the initial enabled state is
        // set here.
        UpdateReadOnlyState();
    }

    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public bool? Value
    {
        get => (bool?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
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

    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(string), typeof(BoolProperty), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(bool?), typeof(BoolProperty), new PropertyMetadata(false));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(BoolProperty), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(BoolProperty), new PropertyMetadata(false, OnIsReadOnlyChanged));

    public static readonly DependencyProperty HeaderWidthProperty =
        DependencyProperty.Register(nameof(HeaderWidth), typeof(GridLength), typeof(BoolProperty), new PropertyMetadata(new GridLength(150)));

    private static void OnIsReadOnlyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        // This guard skips any object that is not a BoolProperty before the state update is
        // called.
        if (dependencyObject is BoolProperty control)
        {
            control.UpdateReadOnlyState();
        }
    }

    private void UpdateReadOnlyState()
    {
        ValueCheckBox.IsEnabled = !IsReadOnly;
    }
}
