/*
 * A ContentControl with a fixed look and a set of labelled slots. A single Style is read from a
 * XAML resource file the first time the type is used, and every instance applies it in its
 * constructor. The title, description, icon, footer, body and body alignments are registered as
 * dependency properties, so markup can set or bind them and the style's setters and template can
 * read them. The control keeps no state of its own beyond these property values.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Velrero.Client.Controls
{
    public sealed class PropertyBoxContentExpander : ContentControl
    {
        /// <summary>
        /// This is initialized once per type and shared by every instance. If the resource file
        /// fails to load or the cast fails, the exception surfaces as a TypeInitializationException
        /// when the first instance is created.
        /// </summary>
        private static readonly Style DefaultControlStyle = LoadDefaultStyle();

        private static Style LoadDefaultStyle()
        {
            // The ms-appx scheme resolves inside the app package, so the XAML file must be
            // packaged at Controls/PropertyBoxContentExpander.xaml.
            var resources = new ResourceDictionary { Source = new Uri("ms-appx:///Controls/PropertyBoxContentExpander.xaml") };
            // The cast throws InvalidCastException if the entry under this key is not a Style.
            return (Style)resources["PropertyBoxContentExpanderStyle"];
        }

        public PropertyBoxContentExpander()
        {
            // This assigns a local value, which outranks implicit styles. A Style that a consumer
            // sets in markup or code replaces it.
            this.Style = DefaultControlStyle;
        }

        /// <summary>
        /// The default is an empty string rather than null, so the property reads as text even when
        /// it was never set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(PropertyBoxContentExpander), new PropertyMetadata(string.Empty));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description), typeof(string), typeof(PropertyBoxContentExpander), new PropertyMetadata(string.Empty));

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        /// <summary>
        /// Icon, Footer and Body default to null, which means nothing has been supplied for that
        /// slot.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(UIElement), typeof(PropertyBoxContentExpander), new PropertyMetadata(null));

        public UIElement Icon
        {
            get => (UIElement)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public static readonly DependencyProperty FooterProperty = DependencyProperty.Register(
            nameof(Footer), typeof(UIElement), typeof(PropertyBoxContentExpander), new PropertyMetadata(null));

        public UIElement Footer
        {
            get => (UIElement)GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        public static readonly DependencyProperty BodyProperty = DependencyProperty.Register(
            nameof(Body), typeof(UIElement), typeof(PropertyBoxContentExpander), new PropertyMetadata(null));

        public UIElement Body
        {
            get => (UIElement)GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        /// <summary>
        /// default(VerticalAlignment) is Top (value 0), while the horizontal alignment below
        /// explicitly defaults to Stretch. An unset body therefore sits at the top and fills the
        /// width.
        /// </summary>
        public static readonly DependencyProperty BodyVerticalAlignmentProperty = DependencyProperty.Register(
            nameof(BodyVerticalAlignment), typeof(VerticalAlignment), typeof(PropertyBoxContentExpander), new PropertyMetadata(default(VerticalAlignment)));

        public VerticalAlignment BodyVerticalAlignment
        {
            get => (VerticalAlignment)GetValue(BodyVerticalAlignmentProperty);
            set => SetValue(BodyVerticalAlignmentProperty, value);
        }

        public static readonly DependencyProperty BodyHorizontalAlignmentProperty = DependencyProperty.Register(
            nameof(BodyHorizontalAlignment), typeof(HorizontalAlignment), typeof(PropertyBoxContentExpander), new PropertyMetadata(HorizontalAlignment.Stretch));

        public HorizontalAlignment BodyHorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(BodyHorizontalAlignmentProperty);
            set => SetValue(BodyHorizontalAlignmentProperty, value);
        }
    }
}
