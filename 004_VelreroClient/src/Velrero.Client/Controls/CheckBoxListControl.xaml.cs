/*
 * Draws one check box per string in ItemsSource, checked when SelectedItems contains that string.
 * As boxes are toggled it edits SelectedItems in place and then raises ItemChecked or
 * ItemUnchecked. Both list properties share OnItemsChanged, so assigning a new list to either one
 * rebuilds every box. Adding to or removing from the same list instance raises no change, so such
 * edits appear only after a list is assigned again.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Velrero.Client.Controls;

public sealed partial class CheckBoxListControl : UserControl
{
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(
            nameof(ItemsSource),
            typeof(List<string>),
            typeof(CheckBoxListControl),
            new PropertyMetadata(null, OnItemsChanged));

    public static readonly DependencyProperty SelectedItemsProperty =
       DependencyProperty.Register(
           nameof(SelectedItems),
           typeof(List<string>),
           typeof(CheckBoxListControl),
           new PropertyMetadata(null, OnItemsChanged));

    public List<string> ItemsSource
    {
        get => (List<string>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public List<string> SelectedItems
    {
        get => (List<string>)GetValue(SelectedItemsProperty);
        set => SetValue(SelectedItemsProperty, value);
    }

    public event EventHandler<CheckBoxChangedEventArgs>? ItemChecked;
    public event EventHandler<CheckBoxChangedEventArgs>? ItemUnchecked;

    public CheckBoxListControl()
    {
        this.InitializeComponent();
    }

    private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is CheckBoxListControl control)
        {
            control.BuildCheckBoxes();
        }
    }

    private void BuildCheckBoxes()
    {
        // Clearing first keeps a rebuild from stacking new boxes under the old ones.
        ItemsPanel.Children.Clear();

        if (ItemsSource == null)
            return;

        if (SelectedItems == null)
        {
            // Assigning the list raises OnItemsChanged, which rebuilds the boxes.
            SelectedItems = [];
            return;
        }

        foreach (var item in ItemsSource)
        {
            var checkBox = new CheckBox
            {
                Content = item.Replace('_', ' '),
                IsChecked = SelectedItems.Contains(item),
                Tag = item
            };

            checkBox.Checked += CheckBox_Checked;
            checkBox.Unchecked += CheckBox_Unchecked;

            ItemsPanel.Children.Add(checkBox);
        }
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox && checkBox.Tag is string item)
        {
            // Assigning a new list here also raises OnItemsChanged, which rebuilds the panel.
            SelectedItems ??= [];

            // This check keeps a string from being added to the selection twice.
            if (!SelectedItems.Contains(item))
            {
                SelectedItems.Add(item);
            }

            // The event is raised after the list is updated, so handlers see the new selection.
            ItemChecked?.Invoke(this, new CheckBoxChangedEventArgs(item, checkBox));
        }
    }

    private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox && checkBox.Tag is string item)
        {
            // Remove drops only the first matching entry and does nothing when the list is null.
            SelectedItems?.Remove(item);

            ItemUnchecked?.Invoke(this, new CheckBoxChangedEventArgs(item, checkBox));
        }
    }
}

/// <summary>
/// Carries the raw item string, not the displayed text, along with the check box that changed.
/// </summary>
public sealed class CheckBoxChangedEventArgs : EventArgs
{
    public string Item { get; }
    public CheckBox CheckBox { get; }

    public CheckBoxChangedEventArgs(string item, CheckBox checkBox)
    {
        Item = item;
        CheckBox = checkBox;
    }
}
