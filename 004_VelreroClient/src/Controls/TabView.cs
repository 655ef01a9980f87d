/*
 * Builds a card-style tab control in code: a header row holds an optional template, a SelectorBar
 * of TabViewItem tabs and an optional command bar, and below it a presenter shows the selected
 * tab's view or Body. A selection can change in three ways: setting SelectedItem, the bar's own
 * SelectionChanged, or a left-button press on a tab. Each way first asks CanLeaveCurrentViewAsync,
 * and if the user refuses, the old selection is put back. Two shared flags coordinate this:
 * _isUpdatingSelection marks the code's own writes so their callbacks return early, and
 * _isSelectionChangeRunning rejects other changes while the unsaved-changes prompt is awaited.
 * After a switch, the current item is loaded into the new tab and OnSelect and SelectionChanged
 * fire; a collection change rehooks the tabs, refills the bar and repairs the selection.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Velrero.Client.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Velrero.Client.Controls
{
    /// <summary>
    /// Content written directly inside the element in XAML becomes Body; tabs are added through
    /// Items.
    /// </summary>
    [ContentProperty(Name = nameof(Body))]
    public sealed class TabView : UserControl
    {
        /// <summary>
        /// A change is routed to HandleSelectedItemChangedAsync, which can write the old value back
        /// after an unsaved-changes prompt, so a set may be undone asynchronously.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem),
            typeof(TabViewItem),
            typeof(TabView),
            new PropertyMetadata(null, (d, e) => OnSelectedItemChanged(d, e)));

        /// <summary>
        /// The NaN default leaves tab heights alone; ApplyTabAppearance treats NaN or any value of
        /// zero or less as "clear", so 0 or -5 clears the height and 32 sets every tab to 32.
        /// </summary>
        public static readonly DependencyProperty TabHeightProperty = DependencyProperty.Register(
            nameof(TabHeight),
            typeof(double),
            typeof(TabView),
            new PropertyMetadata(double.NaN, (d, e) => OnTabAppearanceChanged(d, e)));

        /// <summary>
        /// The bar is forced to show labels on the right and is hidden by collapsing its presenter
        /// when null.
        /// </summary>
        public static readonly DependencyProperty HeaderCommandBarProperty = DependencyProperty.Register(
            nameof(HeaderCommandBar),
            typeof(CommandBar),
            typeof(TabView),
            new PropertyMetadata(null, (d, e) => OnHeaderCommandBarChanged(d, e)));

        /// <summary>
        /// Copied onto every tab when it changes and whenever items are resynced; TabViewItem.Load
        /// uses it to reject items of another type.
        /// </summary>
        public static readonly DependencyProperty ItemTypeProperty = DependencyProperty.Register(
            nameof(ItemType),
            typeof(Type),
            typeof(TabView),
            new PropertyMetadata(null, (d, e) => OnItemTypeChanged(d, e)));

        /// <summary>
        /// Each new template is instantiated with LoadContent and placed before the tabs; a null
        /// template, or a root that is not a UIElement, leaves that slot empty.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register(
            nameof(HeaderTemplate),
            typeof(DataTemplate),
            typeof(TabView),
            new PropertyMetadata(null, (d, e) => ((TabView)d)._headerTemplateHost.Child = ((DataTemplate)e.NewValue)?.LoadContent() as UIElement));

        /// <summary>
        /// A change only refreshes the presenter, because Body is shown only while there is no
        /// selected tab or that tab has no View.
        /// </summary>
        public static readonly DependencyProperty BodyProperty = DependencyProperty.Register(
            nameof(Body),
            typeof(object),
            typeof(TabView),
            new PropertyMetadata(null, (d, e) => ((TabView)d).UpdateSelectedContent()));

        private readonly Border _headerTemplateHost = new() { VerticalAlignment = VerticalAlignment.Center };
        private readonly SelectorBar _selectorBar;
        private readonly ContentPresenter _selectedContentPresenter;
        private readonly ContentPresenter _headerCommandBarPresenter;
        /// <summary>
        /// Stored as one delegate instance so that RemoveHandler in RebuildTrackedItems matches the
        /// instance passed to AddHandler.
        /// </summary>
        private readonly PointerEventHandler _tabPointerPressedHandler;
        /// <summary>
        /// Set around the code's own writes to SelectedItem and to the bar, so the callbacks those
        /// writes trigger return early instead of starting another selection.
        /// </summary>
        private bool _isUpdatingSelection;
        /// <summary>
        /// True while a switch is awaiting the leave prompt; any other selection attempt in that
        /// time is reverted.
        /// </summary>
        private bool _isSelectionChangeRunning;
        private readonly TabViewItemCollection _items = new TabViewItemCollection();
        /// <summary>
        /// Holds the tabs that currently have handlers attached; it is needed because after a
        /// removal Items no longer lists the removed tab, so the handlers are detached through this
        /// list.
        /// </summary>
        private readonly List<TabViewItem> _trackedItems = new List<TabViewItem>();

        public TabView()
        {
            _tabPointerPressedHandler = Item_PointerPressed;
            // Two rows: the auto-height header and a star row that gives all remaining space to
            // the selected content.
            var rootHost = new Grid
            {
                RowSpacing = 0,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(0),
                BorderThickness = new Thickness(1),
                Background = Application.Current.Resources["CardBackgroundFillColorDefaultBrush"] as Brush,
                BorderBrush = Application.Current.Resources["CardStrokeColorDefaultBrush"] as Brush
            };

            rootHost.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootHost.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var headerHost = new Grid
            {
                ColumnSpacing = 8,
                Padding = new Thickness(8, 0, 0, 0),
                Height = 48,
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = Application.Current.Resources["CardStrokeColorDefaultBrush"] as Brush
            };

            // The header has three columns: the template at its natural width, the tabs filling
            // the rest, and the command bar at its natural width on the right.
            headerHost.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerHost.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerHost.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            _selectorBar = new SelectorBar();
            // These resource overrides zero the bar's padding; each TabViewItem then supplies its
            // own padding under the same key.
            _selectorBar.Resources["SelectorBarItemPadding"] = new Thickness(0);
            _selectorBar.Resources["SelectorBarPadding"] = new Thickness(0);
            _selectorBar.Resources["SelectorBarItemPillWidth"] = 36d;
            _selectorBar.VerticalAlignment = VerticalAlignment.Center;

            _headerCommandBarPresenter = new ContentPresenter
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            Grid.SetColumn(_selectorBar, 1);
            Grid.SetColumn(_headerCommandBarPresenter, 2);
            headerHost.Children.Add(_headerTemplateHost);
            headerHost.Children.Add(_selectorBar);
            headerHost.Children.Add(_headerCommandBarPresenter);

            _selectedContentPresenter = new ContentPresenter
            {
                Background = Application.Current.Resources["CardBackgroundFillColorDefaultBrush"] as Brush
            };

            Grid.SetRow(headerHost, 0);
            Grid.SetRow(_selectedContentPresenter, 1);
            rootHost.Children.Add(headerHost);
            rootHost.Children.Add(_selectedContentPresenter);
            Content = rootHost;

            // Hooks the handlers before setting up the initial state; with no items,
            // EnsureSelection leaves SelectedItem null, so Body is shown.
            _selectorBar.SelectionChanged += SelectorBar_SelectionChanged;
            _items.CollectionChanged += Items_CollectionChanged;
            UpdateHeaderCommandBar();
            EnsureSelection();
            UpdateSelectedContent();
        }

        public TabViewItemCollection Items => _items;

        public TabViewItem SelectedItem
        {
            get { return (TabViewItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public double TabHeight
        {
            get { return (double)GetValue(TabHeightProperty); }
            set { SetValue(TabHeightProperty, value); }
        }

        public CommandBar HeaderCommandBar
        {
            get { return (CommandBar)GetValue(HeaderCommandBarProperty); }
            set { SetValue(HeaderCommandBarProperty, value); }
        }

        /// <summary>
        /// Shown in the header before the tabs.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// The content shown while no tab is selected (a TabView without tabs shows only this).
        /// </summary>
        public object Body
        {
            get { return GetValue(BodyProperty); }
            set { SetValue(BodyProperty, value); }
        }

        public Type ItemType
        {
            get { return (Type)GetValue(ItemTypeProperty); }
            set { SetValue(ItemTypeProperty, value); }
        }

        /// <summary>
        /// The last value passed to Load(object); it is handed to the selected tab on each Load and
        /// after every collection change.
        /// </summary>
        public object CurrentItem { get; private set; }

        /// <summary>
        /// Derived from SelectedItem; -1 means no selection. With 3 tabs, setting 5 or -1 sets
        /// SelectedItem to null, which shows Body.
        /// </summary>
        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); }
            set { SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null; }
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Only the selected tab loads now; the other tabs receive CurrentItem when they are
        /// selected later.
        /// </summary>
        public void Load(object item)
        {
            CurrentItem = item;
            Load();
        }

        public void Load()
        {
            SelectedItem?.Load(CurrentItem);
        }

        private static void OnSelectedItemChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is TabView tabView)
            {
                // The callback can't await, so the task is started and discarded; SelectedItem
                // already holds newItem while any prompt is pending.
                _ = tabView.HandleSelectedItemChangedAsync((TabViewItem)args.OldValue, (TabViewItem)args.NewValue);
            }
        }

        private static void OnTabAppearanceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs _)
        {
            if (dependencyObject is TabView tabView)
            {
                tabView.ApplyTabAppearance();
            }
        }

        private static void OnHeaderCommandBarChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs _)
        {
            if (dependencyObject is TabView tabView)
            {
                tabView.UpdateHeaderCommandBar();
            }
        }

        private static void OnItemTypeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs _)
        {
            if (dependencyObject is TabView tabView)
            {
                tabView.ApplyItemType();
            }
        }

        /// <summary>
        /// Handles writes to SelectedItem, which are already committed when this runs, so every
        /// refusal path writes oldItem back through RevertSelection.
        /// </summary>
        private async Task HandleSelectedItemChangedAsync(TabViewItem oldItem, TabViewItem newItem)
        {
            if (_isUpdatingSelection)
            {
                return;
            }

            // Another switch is still awaiting its prompt, so this one is undone at once.
            if (_isSelectionChangeRunning)
            {
                RevertSelection(oldItem);
                return;
            }

            // A tab that is not in Items can't be selected; null is allowed and shows Body.
            if (newItem != null && !Items.Contains(newItem))
            {
                RevertSelection(oldItem);
                return;
            }

            _isSelectionChangeRunning = true;

            try
            {
                if (!await CanLeaveCurrentViewAsync(oldItem))
                {
                    RevertSelection(oldItem);
                    return;
                }

                // The bar is synced under the flag so that its SelectionChanged doesn't start
                // SelectItemAsync again.
                UpdateSelectorBarSelection();
                UpdateSelectedContent();

                // Loading and the selection events run only when the item really changed.
                if (oldItem != newItem)
                {
                    Load();
                    RaiseItemSelected(newItem);
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                _isSelectionChangeRunning = false;
            }
        }

        /// <summary>
        /// Order matters: handlers are rehooked and the bar is refilled first, then EnsureSelection
        /// falls back to the first tab if the selected one was removed, then the content and
        /// CurrentItem are refreshed. No selection events are raised here.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs _)
        {
            RebuildTrackedItems();
            SyncItems();
            EnsureSelection();
            UpdateSelectedContent();
            Load();
        }

        /// <summary>
        /// Detaches everything and attaches again, so tabs that stayed in the collection never end
        /// up with duplicate handlers.
        /// </summary>
        private void RebuildTrackedItems()
        {
            foreach (TabViewItem item in _trackedItems)
            {
                item.ViewChanged -= Item_ViewChanged;
                item.RemoveHandler(UIElement.PointerPressedEvent, _tabPointerPressedHandler);
            }

            _trackedItems.Clear();

            foreach (TabViewItem item in Items)
            {
                item.ViewChanged += Item_ViewChanged;
                // handledEventsToo is true, so the press still arrives when the SelectorBarItem
                // has already handled it.
                item.AddHandler(UIElement.PointerPressedEvent, _tabPointerPressedHandler, true);
                _trackedItems.Add(item);
            }
        }

        private void SyncItems()
        {
            // The bar is rebuilt in full from Items, which also reapplies height and ItemType to
            // newly added tabs.
            _selectorBar.Items.Clear();

            foreach (TabViewItem item in Items)
            {
                ApplyTabAppearance(item);
                ApplyItemType(item);
                _selectorBar.Items.Add(item);
            }
        }

        private void ApplyTabAppearance()
        {
            foreach (TabViewItem item in Items)
            {
                ApplyTabAppearance(item);
            }
        }

        private void ApplyTabAppearance(TabViewItem item)
        {
            if (double.IsNaN(TabHeight) || TabHeight <= 0)
            {
                item.ClearValue(FrameworkElement.HeightProperty);
            }
            else
            {
                item.Height = TabHeight;
            }
        }

        private void ApplyItemType()
        {
            foreach (TabViewItem item in Items)
            {
                ApplyItemType(item);
            }
        }

        private void ApplyItemType(TabViewItem item)
        {
            item.ItemType = ItemType;
        }

        /// <summary>
        /// Keeps a selection that is still in Items; otherwise picks the first tab, or null when
        /// there are none. The write happens under the flag, so there is no prompt and no event.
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

        /// <summary>
        /// Writes both the property and the bar under the flag, then refreshes the presenter so it
        /// matches the restored tab.
        /// </summary>
        private void RevertSelection(TabViewItem item)
        {
            _isUpdatingSelection = true;
            SetValue(SelectedItemProperty, item);
            _selectorBar.SelectedItem = item;
            _isUpdatingSelection = false;
            UpdateSelectedContent();
        }

        private void UpdateSelectorBarSelection()
        {
            _isUpdatingSelection = true;
            _selectorBar.SelectedItem = SelectedItem;
            _isUpdatingSelection = false;
        }

        private void UpdateSelectedContent()
        {
            // Shows the selected tab's view; with no tab selected, or a tab whose View is null,
            // Body is shown instead.
            _selectedContentPresenter.Content = (object)SelectedItem?.View ?? Body;
        }

        private void UpdateHeaderCommandBar()
        {
            if (HeaderCommandBar != null)
            {
                // Overrides the label position each time a bar is assigned.
                HeaderCommandBar.DefaultLabelPosition = CommandBarDefaultLabelPosition.Right;
            }

            _headerCommandBarPresenter.Content = HeaderCommandBar;
            _headerCommandBarPresenter.Visibility = HeaderCommandBar == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Only a View change on the selected tab refreshes the presenter; the others are picked up
        /// when they become selected.
        /// </summary>
        private void Item_ViewChanged(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, SelectedItem))
            {
                UpdateSelectedContent();
            }
        }

        private async void Item_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            if (sender is not TabViewItem item)
            {
                return;
            }

            // Presses other than a left-button press are ignored.
            if (!e.GetCurrentPoint(item).Properties.IsLeftButtonPressed)
            {
                return;
            }

            e.Handled = true;
            await SelectItemAsync(item);
        }

        private async void SelectorBar_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs _)
        {
            // Clicks on the bar arrive here with the bar already showing the new tab, so every
            // refusal path calls UpdateSelectorBarSelection to move it back.
            await SelectItemAsync(sender.SelectedItem as TabViewItem);
        }

        /// <summary>
        /// Unlike the SelectedItem path, this one commits the new value only after the prompt
        /// succeeds, so a refusal needs only the bar reset.
        /// </summary>
        private async Task SelectItemAsync(TabViewItem selectedItem)
        {
            if (_isUpdatingSelection)
            {
                return;
            }

            // Pressing the tab that is already selected, or the bar echoing this method's own
            // sync, ends here without loading again.
            if (SelectedItem == selectedItem)
            {
                return;
            }

            if (_isSelectionChangeRunning)
            {
                UpdateSelectorBarSelection();
                return;
            }

            _isSelectionChangeRunning = true;
            TabViewItem previousItem = SelectedItem;

            try
            {
                if (!await CanLeaveCurrentViewAsync(previousItem))
                {
                    UpdateSelectorBarSelection();
                    return;
                }

                // Written under the flag, so OnSelectedItemChanged returns early and does not
                // repeat the sequence.
                _isUpdatingSelection = true;
                SetValue(SelectedItemProperty, selectedItem);
                _isUpdatingSelection = false;

                UpdateSelectorBarSelection();
                UpdateSelectedContent();
                Load();
                RaiseItemSelected(selectedItem);
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                // Resetting in finally keeps the flags clear even if loading or an event handler
                // throws.
                _isUpdatingSelection = false;
                _isSelectionChangeRunning = false;
            }
        }

        /// <summary>
        /// Prompts only when the leaving tab's view reports HasChanges; a null tab or null view
        /// passes. Only the primary "Yes" answer allows the switch; any other result keeps the
        /// current tab.
        /// </summary>
        private async Task<bool> CanLeaveCurrentViewAsync(TabViewItem item)
        {
            if (item?.View?.HasChanges != true)
            {
                return true;
            }

            ContentDialogResult result = await MessageDialog.ShowQuestionAsync(
                this,
                "Unsaved changes",
                "You have unsaved changes. Are you sure you want to leave this page?",
                "Yes",
                "No",
                null);

            return result == ContentDialogResult.Primary;
        }

        private void RaiseItemSelected(TabViewItem item)
        {
            item?.RaiseOnSelect();
        }
    }
}
