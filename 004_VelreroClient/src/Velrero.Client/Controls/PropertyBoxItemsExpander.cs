/*
 * An ItemsControl counterpart of the content expander that takes its rows from the inherited Items
 * or ItemsSource instead of a single body. It loads its Style once per type from its own XAML
 * resource file and assigns that style to each instance in the constructor. It exposes only title,
 * description, icon and footer dependency properties.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace Velrero.Client.Controls
{
  public sealed class PropertyBoxItemsExpander : ItemsControl
  {
    /// <summary>
    /// This is created when the type is first used and shared by all instances. A load or cast
    /// failure here surfaces as a TypeInitializationException.
    /// </summary>
    static readonly Style DefaultControlStyle = LoadDefaultStyle();

    private static Style LoadDefaultStyle()
    {
      var resources = new ResourceDictionary { Source = new Uri("ms-appx:///Controls/PropertyBoxItemsExpander.xaml") };
      return (Style)resources["PropertyBoxItemsExpanderStyle"];
    }

    public PropertyBoxItemsExpander()
    {
      // This is a local value, so it takes precedence over any implicit style. A Style set later
      // by the consumer overrides it.
      Style = DefaultControlStyle;
    }

    /// <summary>
    /// As in the content variant, text properties default to empty strings and element properties
    /// default to null.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(PropertyBoxItemsExpander),
        new PropertyMetadata(string.Empty));

    public string Title
    {
      get => (string)GetValue(TitleProperty);
      set => SetValue(TitleProperty, value);
    }

    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        nameof(Description), typeof(string), typeof(PropertyBoxItemsExpander),
        new PropertyMetadata(string.Empty));

    public string Description
    {
      get => (string)GetValue(DescriptionProperty);
      set => SetValue(DescriptionProperty, value);
    }

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(UIElement), typeof(PropertyBoxItemsExpander),
        new PropertyMetadata(null));

    public UIElement Icon
    {
      get => (UIElement)GetValue(IconProperty);
      set => SetValue(IconProperty, value);
    }

    public static readonly DependencyProperty FooterProperty = DependencyProperty.Register(
        nameof(Footer), typeof(UIElement), typeof(PropertyBoxItemsExpander),
        new PropertyMetadata(null));

    public UIElement Footer
    {
      get => (UIElement)GetValue(FooterProperty);
      set => SetValue(FooterProperty, value);
    }
  }
}
