/*
 * Hosts the application shell: menu items name their page in their Tag, a Frame shows that page,
 * and a breadcrumb bar mirrors the menu path to the current item. Startup, selection changes and
 * breadcrumb clicks all go through NavigateToNavigationItem, which guards unsaved edits, resolves
 * the page type by reflection and navigates the frame. The frame's Navigated event then syncs the
 * menu selection, the logger's current page and the breadcrumbs. Once the current account loads, a
 * notification listener is started, and its messages can log out, close the app or show a dialog;
 * closing the window unsubscribes and stops it.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Velrero.Client.Dialogs;
using Velrero.Client.Helpers;
using Velrero.Client.Pages;
using Velrero.Data.Database;
using Velrero.Data.Messages;
using Velrero.Data.Records;
using System.IO;

namespace Velrero.Client.AppWindows
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Set only after StartAsync completes, so a later call never starts the listener twice and
        /// closing only stops a listener that actually started.
        /// </summary>
        private bool _notificationsStarted;
        /// <summary>
        /// Stays null until LoadUserInfoAsync succeeds; the change-password action does nothing
        /// while it is null.
        /// </summary>
        AccountRecord? account;

        /// <summary>
        /// A List raises no change notifications, so each update builds a new list and reassigns
        /// ItemsSource to refresh the bar.
        /// </summary>
        private List<BreadcrumbItemInfo> _breadcrumbItems = new();

        public MainWindow()
        {
            this.InitializeComponent();

            // Drawing content into the title bar area lets the custom titleBar element act as the
            // window's title bar and drag region.
            this.ExtendsContentIntoTitleBar = true;
            this.AppWindow.TitleBar.PreferredHeightOption = TitleBarHeightOption.Tall;
            this.SetTitleBar(titleBar);

            var icon = Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");
            AppWindow.SetIcon(icon);

            // These DB events are unsubscribed in MainWindow_Closed.
            Closed += MainWindow_Closed;
            DB.Notifications.NotificationReceived += Notifications_NotificationReceived;
            DB.Notifications.ListenerError += Notifications_ListenerError;

            BreadcrumbBar1.ItemsSource = _breadcrumbItems;

            // A group item without a page Tag resolves to its first descendant that has one, so
            // startup still lands on a page.
            var firstNavItem = GetFirstNavigableItem(navView.MenuItems);
            if (firstNavItem != null)
            {
                NavigateToNavigationItem(firstNavItem);
            }

            // Not awaited; the constructor returns before the account is loaded, and notifications
            // start only once it is.
            LoadUserInfoAsync();
        }

        private void MainWindow_SizeChanged(object sender, WindowSizeChangedEventArgs args)
        {
            // The state changes only when the width is strictly on the other side of 500; at
            // exactly 500 the logo keeps its current visibility.
            if (Logo.Visibility == Visibility.Visible && args.Size.Width < 500)
            {
                Logo.Visibility = Visibility.Collapsed;
            }
            else if (Logo.Visibility == Visibility.Collapsed && args.Size.Width > 500)
            {
                Logo.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs for menu navigation and for back navigation alike; after GoBack the selected item
        /// no longer matches the page, so the menu tree is searched for it.
        /// </summary>
        private void NavFrame_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.SourcePageType == null)
            {
                Logger.SetCurrentPage(null, null);
                UpdateBreadcrumbs(null);
                return;
            }

            // Find the corresponding NavigationViewItem and update breadcrumbs
            var currentItem = navView.SelectedItem as NavigationViewItem;
            if (currentItem == null || GetPageType(currentItem) != e.SourcePageType)
            {
                currentItem = FindItemByPageType(navView.MenuItems, e.SourcePageType);
            }

            // Setting SelectedItem raises SelectionChanged, which calls NavigateToNavigationItem
            // again; because the frame already shows this page type, that call only refreshes the
            // breadcrumbs.
            if (currentItem != null && !object.ReferenceEquals(navView.SelectedItem, currentItem))
            {
                navView.SelectedItem = currentItem;
            }

            // Falls back to the short type name when FullName is null.
            Logger.SetCurrentPage(e.SourcePageType.FullName ?? e.SourcePageType.Name, currentItem != null ? GetNavigationItemTitle(currentItem) : null);
            UpdateBreadcrumbs(currentItem);
        }

        private void TitleBar_BackRequested(TitleBar sender, object args)
        {
            if (navFrame.CanGoBack)
            {
                // Navigate without animation for snappier feel
                navFrame.GoBack(new SuppressNavigationTransitionInfo());
            }
        }

        private void navView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            if (args.SelectedItem is not NavigationViewItem navigationItem)
            {
                return;
            }

            NavigateToNavigationItem(navigationItem);
        }

        private void BreadcrumbBar1_ItemClicked(BreadcrumbBar sender, BreadcrumbBarItemClickedEventArgs args)
        {
            // Guards against a stale index, since the list may have been replaced after the bar
            // was rendered.
            if (args.Index < 0 || args.Index >= _breadcrumbItems.Count)
            {
                return;
            }

            NavigateToNavigationItem(_breadcrumbItems[args.Index].NavigationItem);
        }

        /// <summary>
        /// Any answer other than the primary button, including dismissing the dialog, returns
        /// before the selection or frame is touched.
        /// </summary>
        private async void NavigateToNavigationItem(NavigationViewItem item)
        {
            if (GlobalValues.isEditing)
            {
                var result = await MessageDialog.ShowQuestionAsync(this, "Unsaved changes", "You have unsaved changes. Are you sure you want to leave this page?", "Yes", "No");
                if (result != ContentDialogResult.Primary)
                {
                    return;
                }

                // Cleared before navigating so the re-entrant SelectionChanged raised below does
                // not prompt a second time.
                GlobalValues.isEditing = false;
            }

            var navigableItem = GetNavigableItem(item);
            if (navigableItem == null)
            {
                return;
            }

            var pageType = GetPageType(navigableItem);
            if (pageType == null)
            {
                return;
            }

            // The reference check keeps the SelectionChanged handler from re-entering endlessly.
            if (!object.ReferenceEquals(navView.SelectedItem, navigableItem))
            {
                navView.SelectedItem = navigableItem;
            }

            // When the page is already shown, Navigate is skipped and Navigated will not fire, so
            // the breadcrumbs are updated here instead.
            if (navFrame.CurrentSourcePageType != pageType)
            {
                navFrame.Navigate(pageType, null, new SuppressNavigationTransitionInfo());
            }
            else
            {
                UpdateBreadcrumbs(navigableItem);
            }
        }

        private void UpdateBreadcrumbs(NavigationViewItem? item)
        {
            if (item == null)
            {
                _breadcrumbItems = new List<BreadcrumbItemInfo>();
                BreadcrumbBar1.ItemsSource = _breadcrumbItems;
                return;
            }

            var navigationPath = new List<NavigationViewItem>();
            // An item not found in the menu tree still gets a single-entry breadcrumb.
            if (!TryBuildNavigationPath(navView.MenuItems, item, navigationPath))
            {
                navigationPath.Add(item);
            }

            _breadcrumbItems = navigationPath
                .Select(current => new BreadcrumbItemInfo(GetNavigationItemTitle(current), current))
                .ToList();
            BreadcrumbBar1.ItemsSource = _breadcrumbItems;
        }

        /// <summary>
        /// Depth-first search with backtracking: path holds the current ancestors. For a menu A
        /// &gt; B &gt; C and target C, path goes [A], [A, B], then [A, B, C] and returns true; a
        /// subtree that misses has its entry removed before the next sibling is tried, so on false
        /// path is left as it was.
        /// </summary>
        private static bool TryBuildNavigationPath(IList<object> items, NavigationViewItem target, List<NavigationViewItem> path)
        {
            foreach (var item in items)
            {
                if (item is not NavigationViewItem navigationItem)
                {
                    continue;
                }

                path.Add(navigationItem);
                if (ReferenceEquals(navigationItem, target) || TryBuildNavigationPath(navigationItem.MenuItems, target, path))
                {
                    return true;
                }

                path.RemoveAt(path.Count - 1);
            }

            return false;
        }

        /// <summary>
        /// Pre-order search: a parent is tested before its children and the first match wins, so
        /// duplicate tags resolve to the earliest item.
        /// </summary>
        private static NavigationViewItem? FindItemByPageType(IList<object> items, Type? pageType)
        {
            foreach (var item in items)
            {
                if (item is not NavigationViewItem navigationItem)
                {
                    continue;
                }

                if (GetPageType(navigationItem) == pageType)
                {
                    return navigationItem;
                }

                var child = FindItemByPageType(navigationItem.MenuItems, pageType);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Mutually recursive with GetNavigableItem, giving the first tagged item in depth-first
        /// order.
        /// </summary>
        private static NavigationViewItem? GetFirstNavigableItem(IList<object> items)
        {
            foreach (var item in items)
            {
                if (item is not NavigationViewItem navigationItem)
                {
                    continue;
                }

                var navigableItem = GetNavigableItem(navigationItem);
                if (navigableItem != null)
                {
                    return navigableItem;
                }
            }

            return null;
        }

        private static NavigationViewItem? GetNavigableItem(NavigationViewItem item)
        {
            if (GetPageType(item) != null)
            {
                return item;
            }

            return GetFirstNavigableItem(item.MenuItems);
        }

        /// <summary>
        /// A Tag of " HomePage " becomes "Velrero.Client.Pages.HomePage"; only this assembly is
        /// searched, and GetType returns null when no such type exists.
        /// </summary>
        private static Type? GetPageType(NavigationViewItem item)
        {
            if (item.Tag is not string pageName || string.IsNullOrWhiteSpace(pageName))
            {
                return null;
            }

            return typeof(MainWindow).Assembly.GetType($"Velrero.Client.Pages.{pageName.Trim()}");
        }

        /// <summary>
        /// Falls back from string content to TextBlock text to the Tag, then to an empty string.
        /// </summary>
        private static string GetNavigationItemTitle(NavigationViewItem item)
        {
            if (item.Content is string content && !string.IsNullOrWhiteSpace(content))
            {
                return content;
            }

            if (item.Content is TextBlock textBlock && !string.IsNullOrWhiteSpace(textBlock.Text))
            {
                return textBlock.Text;
            }

            return item.Tag as string ?? string.Empty;
        }

        private void TitleBar_PaneToggleRequested(TitleBar sender, object args)
        {
            navView.IsPaneOpen = !navView.IsPaneOpen;
        }

        private void ProfileButton_Click(object sender, RoutedEventArgs e)
        {
            ProfileButtonTeachingTip.IsOpen = !ProfileButtonTeachingTip.IsOpen;
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            Logout();
        }

        /// <summary>
        /// The teaching tip's close button logs out rather than just closing the tip.
        /// </summary>
        private void ProfileButtonTeachingTip_CloseButtonClick(TeachingTip sender, object args)
        {
            Logout();
        }

        private void Logout()
        {
            var baseDir = Directory.GetParent(AppContext.BaseDirectory)?.FullName;
            // With no parent directory the method returns without exiting the app.
            if (baseDir == null) return;

            var launcherPath = Path.Combine(baseDir, "Velrero.Launcher.exe");
            if (File.Exists(launcherPath))
            {
                System.Diagnostics.Process.Start(launcherPath);
            }
            // The app exits whether or not the launcher was found and started.
            App.Current.Exit();
        }

        private void CloseApp()
        {
            App.Current.Exit();
        }

        private async void LoadUserInfoAsync()
        {
            var userResult = await AccountRecord.GetCurrentAccount();

            // On failure the profile fields keep their defaults and notifications are not started.
            if (userResult.Success && userResult.Item != null)
            {
                account = userResult.Item;
                InitialsTextBox.Text = account.Initials;
                ProfileButtonTeachingTip.Title = account.FullName;
                ProfileButtonTeachingTip.Subtitle = account.Department;
                await EnsureNotificationsStartedAsync();
            }
        }

        private async void ProfileButtonTeachingTip_ActionButtonClick(TeachingTip sender, object args)
        {
            if (account == null || this.Content is not FrameworkElement root)
            {
                return;
            }

            // Closing the tip before showing the dialog avoids two overlapping popups.
            ProfileButtonTeachingTip.IsOpen = false;

            var dialog = ChangePasswordDialog.CreateForCurrentAccount(account);
            // A ContentDialog needs a XamlRoot before ShowAsync in WinUI 3.
            dialog.XamlRoot = root.XamlRoot;
            await dialog.ShowAsync();
        }

        private async Task EnsureNotificationsStartedAsync()
        {
            if (_notificationsStarted)
            {
                return;
            }

            var instanceId = DB.ClientSessionInfo?.InstanceId;
            // Returns without setting the flag, so a later call can still start the listener once
            // an instance id exists.
            if (string.IsNullOrWhiteSpace(instanceId))
            {
                return;
            }

            // Listens on the shared "global" channel plus a channel specific to this client
            // instance.
            await DB.Notifications.StartAsync("global", MessagesService.GetInstanceChannel(instanceId));
            _notificationsStarted = true;
        }

        private void Notifications_ListenerError(object? sender, Exception ex)
        {
            Logger.Error(ex, "MainWindow", "Notifications.ListenerError");
        }

        /// <summary>
        /// The event may arrive off the UI thread, so handling is marshalled onto the dispatcher;
        /// the returned task is discarded because HandleNotificationAsync logs its own dialog
        /// errors.
        /// </summary>
        private void Notifications_NotificationReceived(object? sender, MessageEventArgs e)
        {
            if (DispatcherQueue == null)
            {
                return;
            }

            if (DispatcherQueue.HasThreadAccess)
            {
                _ = HandleNotificationAsync(e.Notification);
                return;
            }

            DispatcherQueue.TryEnqueue(() => _ = HandleNotificationAsync(e.Notification));
        }

        private async Task HandleNotificationAsync(Message notification)
        {
            // Matching ignores case and surrounding spaces, so " Logout " counts as "logout".
            var action = notification.Action?.Trim().ToLowerInvariant();
            if (action == "logout")
            {
                Logout();
                return;
            }

            if (action == "close")
            {
                CloseApp();
                return;
            }

            var title = string.IsNullOrWhiteSpace(notification.Title) ? "Message" : notification.Title;
            // Falls back to the original, untrimmed Action; with empty Text and Action "refresh",
            // a dialog titled "Message" shows "refresh".
            var message = string.IsNullOrWhiteSpace(notification.Text) ? notification.Action : notification.Text;

            // Nothing is shown when there is no message text or the window has no element content
            // to host the dialog.
            if (string.IsNullOrWhiteSpace(message) || Content is not FrameworkElement root)
            {
                return;
            }

            try
            {
                await MessageDialog.ShowMessageAsync(root, title, message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MainWindow", "HandleNotificationAsync");
            }
        }

        /// <summary>
        /// Handlers are removed first so no notification is handled while the listener is stopping.
        /// </summary>
        private async void MainWindow_Closed(object sender, WindowEventArgs args)
        {
            DB.Notifications.NotificationReceived -= Notifications_NotificationReceived;
            DB.Notifications.ListenerError -= Notifications_ListenerError;

            if (_notificationsStarted)
            {
                await DB.Notifications.StopAsync();
            }
        }
    }
}
