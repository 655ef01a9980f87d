/*
 * A tabbed card control whose visual tree is built in code: a 48-pixel header strip holding a
 * SelectorBar and an optional command bar, above a ContentPresenter that shows the selected tab's
 * content. TabPanelItem objects go into an observable collection, and each change to it
 * re-subscribes content notifications, refills the SelectorBar, repairs the selection and
 * refreshes the shown content. The selection lives in the SelectedItem dependency property and is
 * mirrored both ways with the SelectorBar. The _isUpdatingSelection flag wraps each programmatic
 * write so the two change handlers do not re-enter each other. When the selection really changes,
 * the new item's OnSelect fires first, then SelectionChanged.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace Velrero.Client.Controls
{
    /// <summary>
    /// Child elements written inside the control in XAML are added to Items.
    /// </summary>
    [Microsoft.UI.Xaml.Markup.ContentProperty(Name = nameof(Items))]
    public sealed class TabPanel : UserControl
    {
        /// <summary>
        /// The change callback rejects items not in Items by writing the old value back.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(TabPanelItem), typeof(TabPanel), new PropertyMetadata(null, OnSelectedItemChanged));

        /// <summary>
        /// The NaN default, like any value of zero or less, clears each item's Height so tabs keep
        /// their natural size.
        /// </summary>
        public static readonly DependencyProperty TabHeightProperty = DependencyProperty.Register(
            nameof(TabHeight), typeof(double), typeof(TabPanel), new PropertyMetadata(double.NaN, OnTabAppearanceChanged));

        public static readonly DependencyProperty HeaderCommandBarProperty = DependencyProperty.Register(
            nameof(HeaderCommandBar), typeof(CommandBar), typeof(TabPanel), new PropertyMetadata(null, OnHeaderCommandBarChanged));

        private readonly TabPanelItemCollection _items = new TabPanelItemCollection();
        /// <summary>
        /// This is a snapshot of the items whose ContentChanged is subscribed. After a removal the
        /// collection no longer holds the removed item, so unsubscribing must walk this list
        /// instead.
        /// </summary>
        private readonly List<TabPanelItem> _trackedItems = new List<TabPanelItem>();
        private readonly SelectorBar _selectorBar;
        private readonly ContentPresenter _selectedContentPresenter;
        private readonly ContentPresenter _headerCommandBarPresenter;
        /// <summary>
        /// While true, HandleSelectedItemChanged and SelectorBar_SelectionChanged return early, so
        /// an internal write does not bounce back as a new selection.
        /// </summary>
        private bool _isUpdatingSelection;

        public TabPanel()
        {
            // Row 0 sizes to the tab strip; row 1 gives all remaining height to the selected
            // content.
            var root = new Grid
            {
                RowSpacing = 0,
                CornerRadius = new CornerRadius(10d),
                Padding = new Thickness(0),
                BorderThickness = new Thickness(1d),
                Background = Application.Current.Resources["CardBackgroundFillColorDefaultBrush"] as Brush,
                BorderBrush = Application.Current.Resources["CardStrokeColorDefaultBrush"] as Brush
            };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) });

            // Column 0 stretches for the tabs; column 1 sizes to the command bar, which is
            // collapsed when absent.
            var tabStrip = new Grid
            {
                ColumnSpacing = 8,
                Padding = new Thickness(8, 0, 0, 0),
                Height = 48,
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = Application.Current.Resources["CardStrokeColorDefaultBrush"] as Brush
            };
            tabStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
            tabStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            _selectorBar = new SelectorBar();
            // Overriding these theme resources removes the SelectorBar's own padding. Each
            // TabPanelItem sets its item padding resource again on itself.
            _selectorBar.Resources["SelectorBarItemPadding"] = new Thickness(0, 0, 0, 0);
            _selectorBar.Resources["SelectorBarPadding"] = new Thickness(0, 0, 0, 0);
            _selectorBar.VerticalAlignment = VerticalAlignment.Center;
            _headerCommandBarPresenter = new ContentPresenter
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(_selectorBar, 0);
            Grid.SetColumn(_headerCommandBarPresenter, 1);
            tabStrip.Children.Add(_selectorBar);
            tabStrip.Children.Add(_headerCommandBarPresenter);

            _selectedContentPresenter = new ContentPresenter();
            _selectedContentPresenter.Background = Application.Current.Resources["CardBackgroundFillColorDefaultBrush"] as Brush;
            Grid.SetRow(tabStrip, 0);
            Grid.SetRow(_selectedContentPresenter, 1);
            root.Children.Add(tabStrip);
            root.Children.Add(_selectedContentPresenter);

            Content = root;

            // Handlers are attached after the tree exists. With Items still empty, the calls below
            // leave SelectedItem null, the content empty and the command bar collapsed.
            _selectorBar.SelectionChanged += SelectorBar_SelectionChanged;
            _items.CollectionChanged += Items_CollectionChanged;
            UpdateHeaderCommandBar();
            EnsureSelection();
            UpdateSelectedContent();
        }

        public TabPanelItemCollection Items => _items;

        public TabPanelItem SelectedItem
        {
            get => (TabPanelItem)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public double TabHeight
        {
            get => (double)GetValue(TabHeightProperty);
            set => SetValue(TabHeightProperty, value);
        }

        public CommandBar HeaderCommandBar
        {
            get => (CommandBar)GetValue(HeaderCommandBarProperty);
            set => SetValue(HeaderCommandBarProperty, value);
        }

        /// <summary>
        /// Derived from SelectedItem: -1 when nothing is selected. An out-of-range value clears the
        /// selection, so with three items, 5 selects nothing and 1 selects Items[1].
        /// </summary>
        public int SelectedIndex
        {
            get => SelectedItem == null ? -1 : Items.IndexOf(SelectedItem);
            set => SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null;
        }

        public event EventHandler SelectionChanged;

        private static void OnSelectedItemChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is TabPanel panel)
            {
                panel.HandleSelectedItemChanged((TabPanelItem)args.OldValue, (TabPanelItem)args.NewValue);
            }
        }

        private static void OnTabAppearanceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is TabPanel panel)
            {
                panel.ApplyTabAppearance();
            }
        }

        private static void OnHeaderCommandBarChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is TabPanel panel)
            {
                panel.UpdateHeaderCommandBar();
            }
        }

        /// <summary>
        /// Guarded internal writes stop here, and their callers do the follow-up work themselves.
        /// </summary>
        private void HandleSelectedItemChanged(TabPanelItem oldItem, TabPanelItem newItem)
        {
            if (_isUpdatingSelection)
            {
                return;
            }

            // An item outside Items is reverted under the guard, so the revert neither refreshes
            // the UI nor raises events.
            if (newItem != null && !Items.Contains(newItem))
            {
                _isUpdatingSelection = true;
                SetValue(SelectedItemProperty, oldItem);
                _isUpdatingSelection = false;
                return;
            }

            UpdateSelectorBarSelection();
            UpdateSelectedContent();

            // Assigning the same item again still resyncs the bar and content but raises no
            // events.
            if (!ReferenceEquals(oldItem, newItem))
            {
                RaiseItemSelected(newItem);
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every collection change reruns the whole sequence. SyncItems must run before
        /// EnsureSelection so the bar already contains the item it is about to select.
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RebuildTrackedItems();
            SyncItems();
            EnsureSelection();
            UpdateSelectedContent();
        }

        private void RebuildTrackedItems()
        {
            foreach (var item in _trackedItems)
            {
                item.ContentChanged -= Item_ContentChanged;
            }

            _trackedItems.Clear();
            foreach (var item in Items)
            {
                item.ContentChanged += Item_ContentChanged;
                _trackedItems.Add(item);
            }
        }

        /// <summary>
        /// Clearing and refilling the bar runs under the guard, so any SelectionChanged it raises
        /// is not copied into SelectedItem.
        /// </summary>
        private void SyncItems()
        {
            _isUpdatingSelection = true;
            _selectorBar.Items.Clear();
            foreach (var item in Items)
            {
                ApplyTabAppearance(item);
                _selectorBar.Items.Add(item);
            }
            _isUpdatingSelection = false;
        }

        private void ApplyTabAppearance()
        {
            foreach (var item in Items)
            {
                ApplyTabAppearance(item);
            }
        }

        /// <summary>
        /// A positive TabHeight is applied directly; NaN or a value of zero or less removes the
        /// local Height.
        /// </summary>
        private void ApplyTabAppearance(TabPanelItem item)
        {
            if (double.IsNaN(TabHeight) || TabHeight <= 0)
            {
                item.ClearValue(FrameworkElement.HeightProperty);
                return;
            }

            item.Height = TabHeight;
        }

        /// <summary>
        /// Keeps a selection that is still in Items. Otherwise it falls back to the first item, or
        /// null when empty. Removing the selected C from [A, B, C] selects A. The guarded write
        /// skips HandleSelectedItemChanged, so this fallback raises no OnSelect or
        /// SelectionChanged.
        /// </summary>
        private void EnsureSelection()
        {
            if (SelectedItem != null && Items.Contains(SelectedItem))
            {
                UpdateSelectorBarSelection();
                return;
            }

            _isUpdatingSelection = true;
            SetValue(SelectedItemProperty, Items.Count > 0 ? Items[0] : null);
            _isUpdatingSelection = false;
            UpdateSelectorBarSelection();
        }

        private void UpdateSelectorBarSelection()
        {
            _isUpdatingSelection = true;
            _selectorBar.SelectedItem = SelectedItem;
            _isUpdatingSelection = false;
        }

        private void UpdateSelectedContent()
        {
            _selectedContentPresenter.Content = SelectedItem?.Content;
        }

        /// <summary>
        /// Labels of a supplied command bar are forced to the right of their icons. The presenter
        /// is collapsed when there is none, so column 1 takes no width.
        /// </summary>
        private void UpdateHeaderCommandBar()
        {
            if (HeaderCommandBar != null)
            {
                HeaderCommandBar.DefaultLabelPosition = CommandBarDefaultLabelPosition.Right;
            }

            _headerCommandBarPresenter.Content = HeaderCommandBar;
            _headerCommandBarPresenter.Visibility = HeaderCommandBar == null ? Visibility.Collapsed : Visibility.Visible;

        }

        /// <summary>
        /// Only the selected item's content is on screen, so changes to other items are ignored.
        /// </summary>
        private void Item_ContentChanged(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, SelectedItem))
            {
                UpdateSelectedContent();
            }
        }

        /// <summary>
        /// Handles selection made through the bar itself. Echoes of internal updates and
        /// reselection of the current item are ignored. Writing under the guard skips
        /// HandleSelectedItemChanged, so content refresh and both events are done here instead.
        /// </summary>
        private void SelectorBar_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
        {
            var selectedItem = sender.SelectedItem as TabPanelItem;

            if (_isUpdatingSelection || ReferenceEquals(SelectedItem, selectedItem))
            {
                return;
            }

            _isUpdatingSelection = true;
            SetValue(SelectedItemProperty, selectedItem);
            _isUpdatingSelection = false;
            UpdateSelectedContent();
            RaiseItemSelected(selectedItem);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseItemSelected(TabPanelItem item)
        {
            item?.RaiseOnSelect();
        }
    }

    /// <summary>
    /// Content set in XAML is not shown inside the tab header; the owning TabPanel shows it in its
    /// content area while this item is selected.
    /// </summary>
    [Microsoft.UI.Xaml.Markup.ContentProperty(Name = nameof(Content))]
    public sealed class TabPanelItem : SelectorBarItem
    {
        private const string SelectorBarItemPaddingResourceKey = "SelectorBarItemPadding";

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(TabPanelItem), new PropertyMetadata(null, OnContentChanged));

        public TabPanelItem()
        {
            ApplyTabPadding(new Thickness(16, 8, 16, 6));
            Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            HorizontalAlignment = HorizontalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        public event TabPanelItemSelectedEventHandler OnSelect;
        internal event EventHandler ContentChanged;

        public string Header
        {
            get => Text;
            // A null header is stored as an empty string.
            set => Text = value ?? string.Empty;
        }

        /// <summary>
        /// Sets both Padding and the item-level padding resource that the panel zeroed on the
        /// SelectorBar.
        /// </summary>
        public Thickness TabPadding
        {
            get => Padding;
            set => ApplyTabPadding(value);
        }

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        internal void RaiseOnSelect()
        {
            // The item is passed as both sender and argument.
            OnSelect?.Invoke(this, this);
        }

        private static void OnContentChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is TabPanelItem item)
            {
                // Lets the owning panel refresh its content area when this item is selected.
                item.ContentChanged?.Invoke(item, EventArgs.Empty);
            }
        }

        private void ApplyTabPadding(Thickness padding)
        {
            Padding = padding;
            Resources[SelectorBarItemPaddingResourceKey] = padding;
        }
    }

    /// <summary>
    /// Its CollectionChanged notifications drive the panel's rebuild of tabs and selection.
    /// </summary>
    public sealed class TabPanelItemCollection : System.Collections.ObjectModel.ObservableCollection<TabPanelItem>
    {
    }
}
