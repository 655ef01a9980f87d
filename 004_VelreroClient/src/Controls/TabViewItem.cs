/*
 * Acts as one tab: it carries the IView shown while it is selected, and it turns the host's
 * current item into a string key that it passes to the view's Load. When the item is null, is not
 * of ItemType, or yields a blank key, the view is cleared instead. The key is read by reflection
 * along KeyPath, or taken from the item's string form when no path is set. Assigning View raises
 * ViewChanged so the hosting TabView can refresh its presenter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Velrero.Client.Views;
using System;
using System.Buffers;
using System.Globalization;
using System.Reflection;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;

namespace Velrero.Client.Controls
{
    /// <summary>
    /// Content written inside the element in XAML sets View.
    /// </summary>
    [ContentProperty(Name = "View")]
    public sealed class TabViewItem : SelectorBarItem
    {
        /// <summary>
        /// TabView zeroes this resource on the bar; each tab stores its own padding under the same
        /// key in its resources.
        /// </summary>
        private const string SelectorBarItemPaddingResourceKey = "SelectorBarItemPadding";

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            nameof(View),
            typeof(IView),
            typeof(TabViewItem),
            new PropertyMetadata(null, (d, e) => OnViewChanged(d, e)));

        public static readonly DependencyProperty KeyPathProperty = DependencyProperty.Register(
            nameof(KeyPath),
            typeof(string),
            typeof(TabViewItem),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ItemTypeProperty = DependencyProperty.Register(
            nameof(ItemType),
            typeof(Type),
            typeof(TabViewItem),
            new PropertyMetadata(null));

        public TabViewItem()
        {
            ApplyTabPadding(new Thickness(16, 8, 16, 6));
            Background = new SolidColorBrush(Colors.Transparent);
            HorizontalAlignment = HorizontalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        public string Header
        {
            get { return Text; }
            // Null is stored as an empty string.
            set { Text = value ?? string.Empty; }
        }

        public Thickness TabPadding
        {
            get => Padding;
            set => ApplyTabPadding(value);
        }

        public IView View
        {
            get { return (IView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public string KeyPath
        {
            get { return (string)GetValue(KeyPathProperty); }
            // Null is stored as empty, which makes ResolveKey fall back to the item's string form.
            set { SetValue(KeyPathProperty, value ?? string.Empty); }
        }

        public Type ItemType
        {
            get { return (Type)GetValue(ItemTypeProperty); }
            set { SetValue(ItemTypeProperty, value); }
        }

        public event TabViewItemSelectedEventHandler OnSelect;

        internal event EventHandler ViewChanged;

        internal void Load(object item)
        {
            if (View == null)
            {
                return;
            }

            if (item == null)
            {
                View.Clear();
                return;
            }

            Type targetType = ItemType;

            // A null ItemType accepts any item; otherwise, for example, an item of an unrelated
            // class clears the view.
            if (targetType != null && !targetType.IsInstanceOfType(item))
            {
                View.Clear();
                return;
            }

            string key = ResolveKey(item);

            // A blank key, such as one from a missing property, clears the view instead of loading
            // it.
            if (string.IsNullOrWhiteSpace(key))
            {
                View.Clear();
                return;
            }

            View.Load(key);
        }

        internal void RaiseOnSelect()
        {
            OnSelect?.Invoke(this, this);
        }

        private static void OnViewChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs _)
        {
            if (dependencyObject is TabViewItem item)
            {
                item.ViewChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Walks the dot-separated path one public instance property at a time, ignoring case. For
        /// example, "Customer.Id" reads Customer and then Id; a value of 42 becomes "42". Segments
        /// are trimmed and empty ones dropped, so "a..b" is read as "a.b"; a null value midway or
        /// an unknown name gives an empty string.
        /// </summary>
        private string ResolveKey(object item)
        {
            if (string.IsNullOrWhiteSpace(KeyPath))
            {
                return Convert.ToString(item, CultureInfo.CurrentCulture) ?? string.Empty;
            }

            object current = item;

            foreach (string segment in KeyPath.Split('.', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                if (current == null)
                {
                    return string.Empty;
                }

                PropertyInfo property = current.GetType().GetProperty(segment, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                if (property == null)
                {
                    return string.Empty;
                }

                current = property.GetValue(current);
            }

            return Convert.ToString(current, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// Sets both the Padding property and the resource, so the bar's template and the item
        /// agree on the padding.
        /// </summary>
        private void ApplyTabPadding(Thickness padding)
        {
            Padding = padding;
            Resources[SelectorBarItemPaddingResourceKey] = padding;
        }
    }
}
