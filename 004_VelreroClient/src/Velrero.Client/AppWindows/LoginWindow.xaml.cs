/*
 * Runs the sign-in window. It pins the window to a non-resizable 680 by 420 DIP frame and restores
 * the saved user name and theme settings. On Login or Enter it builds a PostgreSQL connection from
 * stored settings plus the typed credentials, opening one connection to test them before asking
 * the App to open the main window. PrepareBeforeShow must run once first: it takes the native
 * handle that the window-procedure hook, DPI resize and show/hide helpers need, and keeps the
 * content transparent until the background animation's first Loaded event reveals and fronts the
 * window. Two Config settings drive the look: THEME_LIGHT picks light, dark or auto, and
 * THEME_NAME picks the animated background, where "Auto" chooses a seasonal theme from today's
 * date. Closing the window detaches the event handlers and puts back the original window
 * procedure.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using Velrero.Client.Controls;
using Velrero.Client.Dialogs;
using Velrero.Client.Helpers;
using Velrero.Data.Database;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.UI;
using WinRT.Interop;

namespace Velrero.Client.AppWindows
{
    public sealed partial class LoginWindow : Window
    {
        /// <summary>
        /// Client size in device-independent pixels; ApplyFixedSizeDip converts it to physical
        /// pixels for the window's current DPI.
        /// </summary>
        private const double TargetWidthDip = 680;
        private const double TargetHeightDip = 420;

        /// <summary>
        /// Standard Win32 values for the DPI-change message, the window-procedure slot used with
        /// SetWindowLongPtr, and the hide and show commands for ShowWindow.
        /// </summary>
        private const int WM_DPICHANGED = 0x02E0;
        private const int GWL_WNDPROC = -4;
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        /// <summary>
        /// "Auto" is a real menu value for both settings, not a theme key: for light mode it
        /// follows the system, and for the background it is resolved by date.
        /// </summary>
        private const string AutoThemeName = "Auto";
        private const string DefaultThemeName = "Default";

        /// <summary>
        /// Zero until PrepareBeforeShow runs; every native helper below checks for zero and does
        /// nothing until then.
        /// </summary>
        private IntPtr _hwnd;
        /// <summary>
        /// Holds the managed delegate whose function pointer is installed as the window procedure,
        /// so the garbage collector cannot reclaim it while native code can still call it.
        /// </summary>
        private WndProcDelegate? _newWndProc;
        /// <summary>
        /// Previous window procedure returned by SetWindowLongPtr; WndProc forwards every message
        /// to it and UnhookWndProc writes it back.
        /// </summary>
        private IntPtr _oldWndProc;

        private bool _windowInitialized;
        /// <summary>
        /// Set by the first Loaded event of the background animation so the reveal sequence runs
        /// only once.
        /// </summary>
        private bool _startupInitialized;
        /// <summary>
        /// Guards LoginAsync against overlapping runs, since both the Login button and Enter in a
        /// text box can start one.
        /// </summary>
        private bool _inLogin;
        /// <summary>
        /// Counts every login attempt, failed ones included; it is only written to the error log.
        /// </summary>
        private int _loginAttempts;

        /// <summary>
        /// Theme keys compare case-insensitively, so a stored THEME_NAME of "autumn" still finds
        /// "Autumn".
        /// </summary>
        private readonly Dictionary<string, ThemeDefinition> _themes = new(StringComparer.OrdinalIgnoreCase);

        public LoginWindow()
        {
            this.InitializeComponent();
            // Subscribed in the constructor so cleanup runs even if PrepareBeforeShow was never
            // called.
            this.Closed += LoginWindow_Closed;
        }

        public void PrepareBeforeShow()
        {
            // Makes the method idempotent; a second call would hook the window procedure twice and
            // register duplicate event handlers.
            if (_windowInitialized)
                return;

            _windowInitialized = true;

            // The handle must be read before HookWndProc and ApplyFixedSizeDip, which both return
            // early while it is zero.
            _hwnd = WindowNative.GetWindowHandle(this);

            HookWndProc();
            this.ExtendsContentIntoTitleBar = true;
            this.SetTitleBar(_TitleBar);

            ConfigureWindowChrome();
            // The first sizing also centers the window; later DPI-driven resizes keep the current
            // position.
            ApplyFixedSizeDip(center: true);
            ApplyWindowIcon();

            _VersionInfo.Text = "Version " + AppInfo.InformationalVersion.Trim();

            // Only the user name and the keep-logged-in flag are restored; the password box always
            // starts empty.
            var userName = Config.GetStringValue("USER_NAME", "");
            var keepLogin = Config.GetBoolValue("KEEP_LOG_IN", false);

            _UserName.Text = userName;
            _KeepLogIn.IsChecked = keepLogin;

            LoadThemes();
            BuildThemeMenu();

            // Subscribed before the saved light/dark preference is applied, so a change in actual
            // theme caused by that preference also updates the title bar and background.
            RootGrid.ActualThemeChanged += RootGrid_ActualThemeChanged;

            var requestedLightTheme = Config.GetStringValue("THEME_LIGHT", AutoThemeName);
            var requestedThemeName = Config.GetStringValue("THEME_NAME", AutoThemeName);

            // SetThemeLight already reapplies the stored THEME_NAME itself; the next call applies
            // the name read here, so with unchanged Config it applies the same theme again.
            SetThemeLight(requestedLightTheme);
            SetThemeMode(requestedThemeName, reloadBackground: false);

            // Content stays invisible until BackgroundAnimation_Loaded sets opacity back to 1, so
            // a half-built frame is never shown.
            RootGrid.Opacity = 0;
            _BackgroundAnimation.Loaded += BackgroundAnimation_Loaded;
        }

        /// <summary>
        /// Hides or shows the native window directly, bypassing Activate; both do nothing before
        /// the handle exists.
        /// </summary>
        public void HideNative()
        {
            if (_hwnd != IntPtr.Zero)
                ShowWindow(_hwnd, SW_HIDE);
        }

        public void ShowNative()
        {
            if (_hwnd != IntPtr.Zero)
                ShowWindow(_hwnd, SW_SHOW);
        }

        private void ConfigureWindowChrome()
        {
            // Only an OverlappedPresenter exposes these switches; with any other presenter the
            // window keeps its defaults, but AppWindow_Changed is still attached.
            if (AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.IsMaximizable = false;
                presenter.IsResizable = false;
                presenter.IsMinimizable = true;
                presenter.SetBorderAndTitleBar(true, true);
            }

            AppWindow.Changed += AppWindow_Changed;
        }

        private void ApplyWindowIcon()
        {
            // Looks for the icon next to the executable; if the file is missing the window keeps
            // its default icon and no error is raised.
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");

            if (File.Exists(path))
                AppWindow.SetIcon(path);
        }

        private async void BackgroundAnimation_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once: the flag and the unsubscribe together stop a later Loaded event, for
            // example after re-templating, from repeating the reveal.
            if (_startupInitialized)
                return;

            _startupInitialized = true;
            _BackgroundAnimation.Loaded -= BackgroundAnimation_Loaded;

            try
            {
                // Yielding posts the rest of the method back to the UI dispatcher, so work already
                // queued there runs before the window becomes visible.
                await Task.Yield();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "LoginWindow", "BackgroundAnimation_Loaded");
            }
            finally
            {
                // The reveal is in finally so the window is still shown and brought forward even
                // if the awaited step throws.
                RootGrid.Opacity = 1;

                ShowNative();
                AppWindowsHelper.BringToFront(this);

                // With a remembered user name the password box gets focus; otherwise focus is left
                // where the framework put it.
                if (!string.IsNullOrEmpty(_UserName.Text))
                    _Password.Focus(FocusState.Programmatic);
            }
        }

        private void _Login_Click(object sender, RoutedEventArgs e)
        {
            // Fire-and-forget; LoginAsync handles its own exceptions and reports them in a dialog,
            // so nothing is lost by discarding the task.
            _ = LoginAsync();
        }

        private void _TextBox_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            // Shares KeyDown with the text boxes so pressing Enter in any of them starts a login;
            // repeated presses are absorbed by the _inLogin guard.
            if (e.Key == Windows.System.VirtualKey.Enter)
                _ = LoginAsync();
        }

        /// <summary>
        /// Verifies the typed credentials by initializing the database layer and opening one
        /// connection. On success it opens the main window; on failure it shows a dialog and stays
        /// on this window.
        /// </summary>
        private async Task LoginAsync()
        {
            if (_inLogin)
                return;

            _inLogin = true;
            _loginAttempts += 1;

            // Null text becomes an empty string, so the database layer always gets non-null
            // credentials.
            var username = _UserName.Text ?? "";
            var password = _Password.Password ?? "";
            var keepLogin = _KeepLogIn.IsChecked == true;

            // User name and keep-logged-in flag are saved before connecting, so they persist even
            // when the login fails; the password is never written to Config.
            Config.SetValue("USER_NAME", username);
            Config.SetValue("KEEP_LOG_IN", keepLogin);

            // Connection settings are re-read on every attempt, so edited Config values apply
            // without restarting; each has a fallback default when the key is absent.
            var dbHost = Config.GetStringValue("DB_HOST", "db-server.example");
            var dbPort = Config.GetIntValue("DB_PORT", 5432);
            var dbDataBase = Config.GetStringValue("DB_DATA_BASE", "velrero");
            var timeout = Config.GetIntValue("DB_TIMEOUT", 15);
            var commandTimeout = Config.GetIntValue("DB_COMMAND_TIMEOUT", 30);
            var pooling = Config.GetBoolValue("DB_POOLING", true);
            var minPoolSize = Config.GetIntValue("DB_MIN_POOL_SIZE", 0);
            var maxPoolSize = Config.GetIntValue("DB_MAXPOOLSIZE", 100);
            var includeErrorDetail = Config.GetBoolValue("DB_INCLUDE_ERROR_DETAIL", false);
            var success = false;

            try
            {
                // Runs on a thread-pool thread so the connection timeout, 15 seconds by default,
                // does not freeze the UI; the awaits return to the UI thread for the dialogs and
                // the window switch.
                await Task.Run(() =>
                {
                    // The session info may be null, in which case a null application name is
                    // passed through.
                    DB.InitPostgreSQL(
                        dbHost,
                        dbPort,
                        dbDataBase,
                        username,
                        password,
                        DB.ClientSessionInfo?.BuildDatabaseApplicationName(),
                        timeout,
                        commandTimeout,
                        pooling,
                        minPoolSize,
                        maxPoolSize,
                        includeErrorDetail);

                    // Opens and immediately disposes one connection purely to prove the
                    // credentials and server work; any failure surfaces as the exception handled
                    // below.
                    using (DB.Open()) { }
                });

                success = true;
            }
            catch (Exception ex)
            {
                // Exceptions that Logger classifies as business database errors are shown with
                // their message and not logged; all others are logged with context first.
                if (Logger.IsBusinessDatabaseException(ex))
                {
                    await MessageDialog.ShowMessageAsync(this, "Error", ex.Message);
                    return;
                }

                // The log context holds host, database name and attempt number only, not the user
                // name or password.
                Logger.Error(ex, "LoginWindow", "LoginAsync", new System.Collections.Generic.Dictionary<string, string?>
                {
                    ["DbHost"] = dbHost,
                    ["DbDatabase"] = dbDataBase,
                    ["LoginAttempt"] = _loginAttempts.ToString()
                });

                await MessageDialog.ShowMessageAsync(this, "Login Error", ex.Message ?? "Unknown error");
                return;
            }
            finally
            {
                // Cleared in finally so the guard is released on success, on both error returns,
                // and if a dialog itself throws.
                _inLogin = false;
            }

            // Reached only when no exception occurred, because both catch paths return.
            if (success)
                OpenMainWindow();
        }

        public void OpenMainWindow()
        {
            // Window switching belongs to the App; if Application.Current is not App, nothing
            // happens.
            if (Application.Current is App app)
                app.OpenMainWindow();
        }

        /// <summary>
        /// Undoes maximization from any source by restoring as soon as the presenter reports the
        /// maximized state, keeping the window at its fixed size.
        /// </summary>
        private void AppWindow_Changed(AppWindow sender, AppWindowChangedEventArgs args)
        {
            if (sender.Presenter is OverlappedPresenter presenter &&
                presenter.State == OverlappedPresenterState.Maximized)
            {
                presenter.Restore();
            }
        }

        /// <summary>
        /// Sizes the window to the DIP target in physical pixels for its current DPI, optionally
        /// centering it; it does nothing before the handle is known.
        /// </summary>
        private void ApplyFixedSizeDip(bool center)
        {
            if (_hwnd == IntPtr.Zero)
                return;

            var dpi = GetDpiForWindow(_hwnd);

            var width = DipToPx(TargetWidthDip, dpi);
            var height = DipToPx(TargetHeightDip, dpi);

            AppWindow.Resize(new Windows.Graphics.SizeInt32(width, height));

            if (center)
                AppWindowsHelper.CenterWindow(this, width, height);
        }

        private static int DipToPx(double dip, uint dpi)
        {
            // Scales by dpi/96 and rounds: at 144 DPI, 680 DIP becomes 1020 px and 420 becomes
            // 630; at 96 DPI the numbers are unchanged.
            return (int)Math.Round(dip * dpi / 96.0);
        }

        private void HookWndProc()
        {
            if (_hwnd == IntPtr.Zero)
                return;

            // The delegate goes into a field before its pointer is taken; a local would be
            // collectable and later messages would call freed code.
            _newWndProc = WndProc;

            var newProc = Marshal.GetFunctionPointerForDelegate(_newWndProc);
            // Swaps this window's procedure for WndProc and keeps the returned previous one for
            // forwarding and unhooking.
            _oldWndProc = SetWindowLongPtr(_hwnd, GWL_WNDPROC, newProc);
        }

        private void UnhookWndProc()
        {
            // Skips unhooking when nothing was hooked, for example if the window closes before
            // PrepareBeforeShow.
            if (_hwnd == IntPtr.Zero || _oldWndProc == IntPtr.Zero)
                return;

            // The original procedure is restored before the delegate is released, so no message
            // can reach a collected delegate.
            SetWindowLongPtr(_hwnd, GWL_WNDPROC, _oldWndProc);
            _oldWndProc = IntPtr.Zero;
            _newWndProc = null;
        }

        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            // On a DPI change the fixed DIP size is reapplied in the new scale without
            // recentering; the message is still forwarded afterwards.
            if (msg == WM_DPICHANGED)
                ApplyFixedSizeDip(center: false);

            // Every message, including WM_DPICHANGED, goes on to the previous procedure so normal
            // window behavior keeps working.
            return CallWindowProc(_oldWndProc, hWnd, msg, wParam, lParam);
        }

        private void LoginWindow_Closed(object sender, WindowEventArgs args)
        {
            // Each detach is wrapped separately and errors are swallowed, so a failure in one
            // cannot stop the remaining cleanup or the unhook at the end.
            try
            {
                AppWindow.Changed -= AppWindow_Changed;
            }
            catch
            {
            }

            try
            {
                _BackgroundAnimation.Loaded -= BackgroundAnimation_Loaded;
            }
            catch
            {
            }

            try
            {
                RootGrid.ActualThemeChanged -= RootGrid_ActualThemeChanged;
            }
            catch
            {
            }

            UnhookWndProc();
        }

        private static string NormalizeThemeLight(string? themeLight)
        {
            // Matching is exact and case-sensitive, so anything other than "Auto", "Dark" or
            // "Light", including null or "dark", becomes "Auto".
            return themeLight switch
            {
                AutoThemeName => AutoThemeName,
                "Dark" => "Dark",
                "Light" => "Light",
                _ => AutoThemeName
            };
        }

        private void _ThemeLight_Change(object sender, RoutedEventArgs e)
        {
            if (sender is not RadioMenuFlyoutItem item)
                return;

            // The menu item's visible text is the value, so these items must be labeled exactly
            // Auto, Dark or Light.
            var themeLight = NormalizeThemeLight(item.Text);

            Config.SetValue("THEME_LIGHT", themeLight);
            SetThemeLight(themeLight);
        }

        /// <summary>
        /// Applies the light/dark preference to the root grid and title bar, checks the matching
        /// menu item, and reapplies the stored background theme so it can switch to its dark or
        /// light image.
        /// </summary>
        private void SetThemeLight(string? themeLight)
        {
            themeLight = NormalizeThemeLight(themeLight);

            // "Auto" maps to ElementTheme.Default, which lets the grid inherit the application
            // theme instead of forcing one.
            RootGrid.RequestedTheme = themeLight switch
            {
                AutoThemeName => ElementTheme.Default,
                "Dark" => ElementTheme.Dark,
                "Light" => ElementTheme.Light,
                _ => ElementTheme.Default
            };

            ApplyTitleBarTheme(this, RootGrid.ActualTheme == ElementTheme.Dark);
            SelectRadioMenuItem("Color mode", themeLight, useTag: false);

            // Runs a layout pass before SetThemeMode, which chooses the dark or light background
            // from RootGrid.ActualTheme.
            RootGrid.UpdateLayout();

            var currentThemeName = Config.GetStringValue("THEME_NAME", AutoThemeName);
            SetThemeMode(currentThemeName, reloadBackground: false);
        }

        /// <summary>
        /// Fires when the effective appearance changes, whether from the menu or the system; the
        /// background is rebuilt for the new appearance.
        /// </summary>
        private void RootGrid_ActualThemeChanged(FrameworkElement sender, object args)
        {
            ApplyTitleBarTheme(this, RootGrid.ActualTheme == ElementTheme.Dark);

            var currentThemeName = Config.GetStringValue("THEME_NAME", AutoThemeName);
            SetThemeMode(currentThemeName, reloadBackground: true);
        }

        private void _ThemeMode_Change(object sender, RoutedEventArgs e)
        {
            if (sender is not RadioMenuFlyoutItem item)
                return;

            // Tag holds the theme key, which can differ from the displayed text ("NewYear" versus
            // "New Year"); the text is used only when no tag is set.
            var themeName = item.Tag?.ToString() ?? item.Text;

            Config.SetValue("THEME_NAME", themeName);
            SetThemeMode(themeName, reloadBackground: true);
        }

        /// <summary>
        /// Applies a background theme by name and checks its menu item. A blank name means "Auto",
        /// and an unknown name falls back to Default or another registered theme.
        /// </summary>
        private void SetThemeMode(string? requestedThemeName, bool reloadBackground)
        {
            requestedThemeName = string.IsNullOrWhiteSpace(requestedThemeName)
                ? AutoThemeName
                : requestedThemeName.Trim();

            var resolvedThemeName = ResolveThemeName(requestedThemeName);

            ApplyTheme(resolvedThemeName, reloadBackground);

            // The menu shows the requested value, not the resolved one: with "Auto" the Auto item
            // stays checked even though a seasonal theme may be running.
            var checkedValue = requestedThemeName;

            // For a stored name no longer registered, the fallback's item is checked so the menu
            // matches the theme actually applied.
            if (!string.Equals(checkedValue, AutoThemeName, StringComparison.OrdinalIgnoreCase) &&
                !_themes.ContainsKey(checkedValue))
            {
                checkedValue = GetFallbackThemeName();
            }

            SelectRadioMenuItem("Theme", checkedValue, useTag: true);
        }

        /// <summary>
        /// Rebuilds the theme registry from scratch. Each entry is a factory that takes the
        /// effective light/dark appearance, so only the background image path changes between
        /// modes; settings not given here keep the defaults of AnimatedBackgroundAnimationSettings.
        /// </summary>
        private void LoadThemes()
        {
            _themes.Clear();

            // Icon lists come from numbered files: a count of 32 yields icon1.png through
            // icon32.png in the Default folder.
            AddTheme(DefaultThemeName, DefaultThemeName, theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath(DefaultThemeName, theme),
                IconUris = GenerateStrings("Assets/Themes/Default/icon", ".png", 32),
                FillNodes = true,
                DrawEdges = true,
                IconScale = 0.5d,
                BoundsRight = -300d,
                BoundsBottom = -50d,
                NodesOpacity = 0.95d,
                MaxNodes = 22,
                ScrollSpeed = 16,
                IconMinDiameter = 28,
                NodeSpawnRate = 2d,
            });

            // With no nodes, edges or icons this theme shows only its background image; the next
            // theme is set up the same way.
            AddTheme("Dodenherdenking", "Dodenherdenking", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Dodenherdenking", theme),
                FillNodes = false,
                DrawEdges = false,
                DrawIcons = false,
                MaxNodes = 0
            });

            AddTheme("Aprilgrap", "Aprilgrap", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Aprilgrap", theme),
                FillNodes = false,
                DrawEdges = false,
                DrawIcons = false,
                MaxNodes = 0
            });

            AddTheme("Autumn", "Autumn", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Autumn", theme),
                IconUris = GenerateStrings("Assets/Themes/Autumn/icon", ".png", 28),
                ScrollSpeed = 35,
                NodeSpawnRate = 5,
                MaxNodes = 10,
                MinNodeRadius = 12,
                MaxNodeRadius = 32,
                MaxNodeSpeed = 45,
                CollisionPadding = 42,
                CollisionIterations = 50,
                IconMinDiameter = 4,
                IconScale = 1,
                MinLinksPerNode = 1,
                MaxLinksPerNode = 1,
                NodesOpacity = 1,
                Direction = AnimatedBackgroundDirection.Left,
                BlendMode = AnimatedBackgroundBlendMode.Multiply
            });

            AddTheme("Christmas", "Christmas", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Christmas", theme),
                IconUris = GenerateStrings("Assets/Themes/Christmas/icon", ".png", 4),
                ScrollSpeed = 35,
                MaxNodes = 70,
                MaxNodeSpeed = 120,
                MinNodeRadius = 4,
                MaxNodeRadius = 14,
                IconMinDiameter = 1,
                CollisionPadding = 20,
                BoundsTop = -200,
                BoundsLeft = -30,
                BoundsRight = -30,
                Direction = AnimatedBackgroundDirection.Down,
                BlendMode = AnimatedBackgroundBlendMode.Overlay
            });

            AddTheme("Easter", "Easter", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Easter", theme),
                IconUris = GenerateStrings("Assets/Themes/Easter/icon", ".png", 1),
                ScrollSpeed = 20,
                MaxNodeRadius = 14,
                MinNodeRadius = 8,
                MaxNodes = 6,
                IconScale = 1,
                BoundsBottom = 5,
                BoundsTop = 200,
                Direction = AnimatedBackgroundDirection.Left,
                PulseIconWidth = true,
                PulseIconWidthAmplitude = 0.2d,
                PulseIconWidthFrequency = 5,
                NodeSpawnRate = 2
            });

            AddTheme("Halloween", "Halloween", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Halloween", theme),
                IconUris = GenerateStrings("Assets/Themes/Halloween/icon", ".png", 12),
                NodeSpawnRate = 1,
                ScrollSpeed = 16,
                MaxLinksPerNode = 2,
                MaxNodeRadius = 28,
                MinNodeRadius = 26,
                CollisionPadding = 70,
                MaxNodes = 10,
                IconScale = 1,
                NodesOpacity = 0.5,
                Direction = AnimatedBackgroundDirection.Left,
                BlendMode = AnimatedBackgroundBlendMode.SourceOver
            });

            AddTheme("Koningsdag", "Koningsdag", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Koningsdag", theme),
                IconUris = GenerateStrings("Assets/Themes/Koningsdag/icon", ".png", 5),
                ScrollSpeed = 60,
                NodeSpawnRate = 20,
                MaxLinksPerNode = 1,
                MaxNodeRadius = 6,
                MinNodeRadius = 2,
                MaxNodes = 200,
                CollisionPadding = 10,
                IconScale = 1,
                Direction = AnimatedBackgroundDirection.Down,
                BoundsTop = -100,
                PulseIconWidth = true,
                PulseIconWidthAmplitude = 1,
                PulseIconWidthFrequency = 0.1d
            });

            // Key "NewYear" is what THEME_NAME and the date logic use, while "New Year" is only
            // the menu label.
            AddTheme("NewYear", "New Year", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("NewYear", theme),
                FireworksColors = new string[]
                {
                    "#DEEBF7", "#C6DBEF", "#9ECAE1", "#6BAED6", "#4292C6", "#2171B5", "#084594",
                    "#E5F5F9", "#CCECE6", "#99D8C9", "#66C2A4", "#41AE76", "#238B45", "#005824",
                    "#FEE0D2", "#FCBBA1", "#FC9272", "#FB6A4A", "#EF3B2C", "#CB181D", "#99000D",
                    "#FEE391", "#FEC44F", "#FE9929", "#EC7014", "#CC4C02", "#8C2D04",
                    "#D53E4F", "#F46D43", "#FDAE61", "#FEE08B", "#E6F598", "#C51B7D", "#DE77AE", "#F1B6DA"
                },
                DrawIcons = false,
                DrawEdges = false,
                FireworksRocketSize = 1.5d,
                MaxNodes = 0,
                FireworksEnabled = true
            });

            AddTheme("Products", "Products", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Products", theme),
                IconUris = GenerateStrings("Assets/Themes/Products/icon", ".png", 61),
                FillNodes = true,
                DrawEdges = false,
                DrawIcons = true,
                MinNodeRadius = 30,
                MaxNodeRadius = 40,
                MaxNodes = 15,
                NodeSpawnRate = 1,
                BoundsRight = -100,
                BoundsBottom = -300,
                Direction = AnimatedBackgroundDirection.Up,
                IconScale = 0.7d
            });

            AddTheme("Spring", "Spring", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Spring", theme),
                IconUris = GenerateStrings("Assets/Themes/Spring/icon", ".png", 4),
                ScrollSpeed = 25,
                MaxLinksPerNode = 5,
                MaxNodeRadius = 14,
                MinNodeRadius = 8,
                MaxNodes = 16,
                CollisionPadding = 32,
                BoundsBottom = -50,
                BoundsRight = -50,
                Direction = AnimatedBackgroundDirection.Left,
                PulseIconWidth = true,
                PulseIconWidthAmplitude = 0.2d,
                PulseIconWidthFrequency = 5
            });

            AddTheme("Summer", "Summer", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Summer", theme),
                IconUris = GenerateStrings("Assets/Themes/Summer/icon", ".png", 4),
                ScrollSpeed = 28,
                MaxLinksPerNode = 2,
                MaxNodeRadius = 14,
                MinNodeRadius = 8,
                MaxNodes = 16,
                CollisionPadding = 50,
                BoundsBottom = -50,
                BoundsRight = -100,
                Direction = AnimatedBackgroundDirection.Left,
                PulseIconWidth = true,
                PulseIconWidthAmplitude = 0.2d,
                PulseIconWidthFrequency = 5
            });

            AddTheme("Valentine", "Valentine", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Valentine", theme),
                IconUris = GenerateStrings("Assets/Themes/Valentine/icon", ".png", 8),
                ScrollSpeed = 14,
                MaxLinksPerNode = 2,
                MaxNodeRadius = 60,
                MinNodeRadius = 8,
                MaxNodes = 6,
                CollisionPadding = 50,
                BoundsBottom = -50,
                BoundsRight = -100,
                NodesOpacity = 0.7,
                Direction = AnimatedBackgroundDirection.Left,
                BlendMode = AnimatedBackgroundBlendMode.Lighter
            });

            AddTheme("Winter", "Winter", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Winter", theme),
                IconUris = GenerateStrings("Assets/Themes/Winter/icon", ".png", 4),
                ScrollSpeed = 35,
                MaxNodes = 70,
                MaxNodeSpeed = 120,
                MinNodeRadius = 4,
                MaxNodeRadius = 14,
                IconMinDiameter = 1,
                CollisionPadding = 20,
                BoundsTop = -200,
                BoundsLeft = -30,
                BoundsRight = -30,
                Direction = AnimatedBackgroundDirection.Down,
                BlendMode = AnimatedBackgroundBlendMode.Screen
            });

            // Two fixed node colors with equal minimum and maximum radius give every node the same
            // size.
            AddTheme("Selnevio", "Selnevio", theme => new()
            {
                BackgroundImageUrl = GetThemeBackgroundPath("Selnevio", theme),
                DrawIcons = false,
                FillNodes = true,
                DrawEdges = false,
                MinNodeRadius = 25,
                MaxNodeRadius = 25,
                BoundsBottom = -200,
                BoundsLeft = -100,
                BoundsRight = -100,
                MaxNodes = 16,
                ScrollSpeed = 16,
                IconMinDiameter = 28,
                NodeSpawnRate = 1,
                Direction = AnimatedBackgroundDirection.Up,
                NodeColors = new string[] { "#FDCC1E", "#393330" }
            });
        }

        /// <summary>
        /// Registers or replaces a theme by key; because the indexer overwrites, a second AddTheme
        /// with the same case-insensitive name replaces the first.
        /// </summary>
        private void AddTheme(string name, string displayName, Func<ElementTheme, AnimatedBackgroundAnimationSettings> factory)
        {
            _themes[name] = new ThemeDefinition
            {
                Name = name,
                DisplayName = displayName,
                Factory = factory
            };
        }

        /// <summary>
        /// Refills the "Theme" submenu with Auto first, then Default, then every other theme sorted
        /// by display name. Each item's Tag holds its key, and all share one radio group so only
        /// one stays checked.
        /// </summary>
        private void BuildThemeMenu()
        {
            var themeMenu = FindMenuSubItem("Theme");

            // If the settings flyout has no "Theme" submenu, no items are created and later
            // selections there simply find nothing.
            if (themeMenu is null)
                return;

            themeMenu.Items.Clear();

            var autoItem = new RadioMenuFlyoutItem
            {
                Text = AutoThemeName,
                Tag = AutoThemeName,
                GroupName = "ThemeMode"
            };

            autoItem.Click += _ThemeMode_Change;
            themeMenu.Items.Add(autoItem);

            // The ordering key puts Default at 0 and everything else at 1, then sorts
            // case-insensitively by display name.
            foreach (var theme in _themes.Values
                         .OrderBy(x => string.Equals(x.Name, DefaultThemeName, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                         .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase))
            {
                var item = new RadioMenuFlyoutItem
                {
                    Text = theme.DisplayName,
                    Tag = theme.Name,
                    GroupName = "ThemeMode"
                };

                item.Click += _ThemeMode_Change;
                themeMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Searches only the top level of the settings button's flyout and returns the first
        /// submenu whose text matches case-insensitively, or null.
        /// </summary>
        private MenuFlyoutSubItem? FindMenuSubItem(string text)
        {
            if (_SettingButton.Flyout is not MenuFlyout flyout)
                return null;

            foreach (var item in flyout.Items)
            {
                if (item is MenuFlyoutSubItem sub &&
                    string.Equals(sub.Text, text, StringComparison.OrdinalIgnoreCase))
                {
                    return sub;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the first radio item whose tag or text equals the value case-insensitively; in a
        /// shared radio group this unchecks the others. It returns false when the submenu or item
        /// is missing, which leaves the previous check in place.
        /// </summary>
        private bool SelectRadioMenuItem(string subMenuText, string itemValue, bool useTag)
        {
            var sub = FindMenuSubItem(subMenuText);

            if (sub is null)
                return false;

            foreach (var item in sub.Items)
            {
                if (item is not RadioMenuFlyoutItem radio)
                    continue;

                var value = useTag
                    ? radio.Tag?.ToString()
                    : radio.Text;

                if (string.Equals(value, itemValue, StringComparison.OrdinalIgnoreCase))
                {
                    radio.IsChecked = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// "Auto" resolves by date, a registered key is kept as given, and anything else falls
        /// back.
        /// </summary>
        private string ResolveThemeName(string requestedThemeName)
        {
            if (string.Equals(requestedThemeName, AutoThemeName, StringComparison.OrdinalIgnoreCase))
                return ResolveAutoThemeName();

            if (_themes.ContainsKey(requestedThemeName))
                return requestedThemeName;

            return GetFallbackThemeName();
        }

        /// <summary>
        /// Picks a seasonal theme for today. The checks run in order and the first match wins,
        /// every range is inclusive, and any day no check covers gets the fallback theme.
        /// </summary>
        private string ResolveAutoThemeName()
        {
            // Both ends are inclusive; DateTime.Today and the constructed dates are all at
            // midnight, so whole days compare correctly.
            static bool InRange(DateTime t, DateTime from, DateTime to) =>
                t >= from && t <= to;

            var now = DateTime.Today;
            var year = now.Year;
            var easter = GetEasterSunday(year);

            if (HasTheme("Dodenherdenking"))
            {
                var memorialDay = new DateTime(year, 5, 4);

                if (now.Date == memorialDay.Date)
                    return "Dodenherdenking";
            }

            // New Year spans the year boundary, so it is tested as two ranges within the current
            // year: December 27 to 31 and January 1 to 4.
            if (HasTheme("NewYear"))
            {
                var newYearBegin = new DateTime(year, 12, 27);
                var newYearEnd = new DateTime(year, 12, 31);

                if (InRange(now, newYearBegin, newYearEnd))
                    return "NewYear";
            }

            if (HasTheme("NewYear"))
            {
                var newYearBegin = new DateTime(year, 1, 1);
                var newYearEnd = new DateTime(year, 1, 4);

                if (InRange(now, newYearBegin, newYearEnd))
                    return "NewYear";
            }

            if (HasTheme("Valentine"))
            {
                var valentineDay = new DateTime(year, 2, 14);

                // Covers the seven days before February 14 and the day itself.
                if (InRange(now, valentineDay.AddDays(-7), valentineDay))
                    return "Valentine";
            }

            // Runs from a week before Easter Sunday through the Monday after; being checked before
            // Koningsdag, Easter wins when the two windows overlap.
            if (HasTheme("Easter") && InRange(now, easter.AddDays(-7), easter.AddDays(1)))
                return "Easter";

            if (HasTheme("Koningsdag"))
            {
                var kingsDay = new DateTime(year, 4, 27);

                // A fixed date of April 27 that falls on a Sunday moves to the Saturday before,
                // and the window is the week leading up to that day.
                if (kingsDay.DayOfWeek == DayOfWeek.Sunday)
                    kingsDay = kingsDay.AddDays(-1);

                if (InRange(now, kingsDay.AddDays(-7), kingsDay))
                    return "Koningsdag";
            }

            if (HasTheme("Halloween"))
            {
                var halloweenDay = new DateTime(year, 10, 31);

                if (InRange(now, halloweenDay.AddDays(-7), halloweenDay))
                    return "Halloween";
            }

            if (HasTheme("Christmas"))
            {
                // Christmas covers December 18 to 26, the New Year range already took December 27
                // to 31, and Winter below applies only to December 1 to 14, so December 15 to 17
                // falls to the fallback.
                var christmasBegin = new DateTime(year, 12, 18);
                var christmasEnd = new DateTime(year, 12, 26);

                if (InRange(now, christmasBegin, christmasEnd))
                    return "Christmas";
            }

            if (now.Month == 12 && now.Day <= 14 && HasTheme("Winter"))
                return "Winter";

            // The season themes cover only the first days of their month: March, June and
            // September 1 to 7.
            if (now.Month == 3 && now.Day <= 7 && HasTheme("Spring"))
                return "Spring";

            if (now.Month == 6 && now.Day <= 7 && HasTheme("Summer"))
                return "Summer";

            if (now.Month == 9 && now.Day <= 7 && HasTheme("Autumn"))
                return "Autumn";

            return GetFallbackThemeName();
        }

        private bool HasTheme(string name)
        {
            return _themes.ContainsKey(name);
        }

        /// <summary>
        /// Prefers Default, then the first key in the dictionary's enumeration order, and as a last
        /// resort returns "Default" even when the registry is empty.
        /// </summary>
        private string GetFallbackThemeName()
        {
            if (_themes.ContainsKey(DefaultThemeName))
                return DefaultThemeName;

            return _themes.Keys.FirstOrDefault() ?? DefaultThemeName;
        }

        /// <summary>
        /// Builds fresh animation settings from the theme's factory and assigns them to the
        /// background control; with an empty registry, or no usable fallback, the current animation
        /// is left alone.
        /// </summary>
        private void ApplyTheme(string themeName, bool reloadBackground)
        {
            if (_themes.Count == 0)
                return;

            if (!_themes.TryGetValue(themeName, out var theme))
            {
                var fallback = GetFallbackThemeName();

                if (!_themes.TryGetValue(fallback, out theme))
                    return;
            }

            // Any non-dark actual theme, including Default, counts as light here, so the factory
            // only ever sees Dark or Light.
            var effectiveTheme = RootGrid.ActualTheme == ElementTheme.Dark
                ? ElementTheme.Dark
                : ElementTheme.Light;

            _BackgroundAnimation.Animation = theme.Factory(effectiveTheme);
        }

        private static string GetThemeBackgroundPath(string themeFolderName, ElementTheme theme)
        {
            // Example: ("Autumn", Dark) gives "Assets/Themes/Autumn/BackgroundDark.png"; every
            // other theme value selects the light image.
            var backgroundFile = theme == ElementTheme.Dark
                ? "BackgroundDark.png"
                : "BackgroundLight.png";

            return AssetPath($"Assets/Themes/{themeFolderName}/{backgroundFile}");
        }

        private static string AssetPath(string relativePath)
        {
            // Converts backslashes to forward slashes and turns null into an empty string.
            return (relativePath ?? "").Replace("\\", "/");
        }

        /// <summary>
        /// Builds count strings numbered from 1: ("icon", ".png", 3) gives icon1.png, icon2.png and
        /// icon3.png; zero gives an empty array and a negative count throws.
        /// </summary>
        private static string[] GenerateStrings(string start, string end, int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            var result = new string[count];

            for (var i = 0; i < count; i++)
                result[i] = $"{start}{i + 1}{end}";

            return result;
        }

        /// <summary>
        /// Colors the title-bar caption buttons for dark or light content. Button backgrounds are
        /// transparent because the content extends into the title bar, and only hover and press get
        /// a tint.
        /// </summary>
        public static void ApplyTitleBarTheme(Microsoft.UI.Xaml.Window window, bool dark)
        {
            var hwnd = WindowNative.GetWindowHandle(window);
            var appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(hwnd));

            // Without a title bar object there is nothing to color, so the method returns before
            // setting any color.
            if (appWindow.TitleBar is null)
                return;

            if (dark)
            {
                appWindow.TitleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
                appWindow.TitleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;

                appWindow.TitleBar.ButtonForegroundColor = Microsoft.UI.Colors.White;
                appWindow.TitleBar.ButtonInactiveForegroundColor = Windows.UI.Color.FromArgb(255, 180, 180, 180);

                appWindow.TitleBar.ButtonHoverBackgroundColor = Windows.UI.Color.FromArgb(255, 45, 45, 45);
                appWindow.TitleBar.ButtonHoverForegroundColor = Microsoft.UI.Colors.White;

                appWindow.TitleBar.ButtonPressedBackgroundColor = Windows.UI.Color.FromArgb(255, 30, 30, 30);
                appWindow.TitleBar.ButtonPressedForegroundColor = Microsoft.UI.Colors.White;

                return;
            }

            appWindow.TitleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
            appWindow.TitleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;

            appWindow.TitleBar.ButtonForegroundColor = Microsoft.UI.Colors.Black;
            appWindow.TitleBar.ButtonInactiveForegroundColor = Windows.UI.Color.FromArgb(255, 120, 120, 120);

            appWindow.TitleBar.ButtonHoverBackgroundColor = Windows.UI.Color.FromArgb(255, 230, 230, 230);
            appWindow.TitleBar.ButtonHoverForegroundColor = Microsoft.UI.Colors.Black;

            appWindow.TitleBar.ButtonPressedBackgroundColor = Windows.UI.Color.FromArgb(255, 210, 210, 210);
            appWindow.TitleBar.ButtonPressedForegroundColor = Microsoft.UI.Colors.Black;
        }

        private void _About_Click(object sender, RoutedEventArgs e)
        {
            // Each click creates and activates a new About window; earlier ones are not reused.
            var window = new AboutWindow();
            window.Activate();
        }

        /// <summary>
        /// Computes the Gregorian Easter Sunday of a year with integer arithmetic only, relying on
        /// truncating division throughout.
        /// </summary>
        public static DateTime GetEasterSunday(int year)
        {
            int a = year % 19;
            int b = year / 100;
            int c = (b) / 4;
            int d = (b) % 4;
            int e = (b + 8) / 25;
            int f = (b - e + 1) / 3;
            int g = (19 * a + b - c - f + 15) % 30;

            int t = year % 100;
            int h = t / 4;
            int i = t - 4 * h;
            int k = (32 + 2 * d + 2 * h - g - i) % 7;
            int l = (a + 11 * g + 22 * k) / 451;

            // The numerator lies between 107 and 149, so m is 3 or 4 (March or April); for example
            // 123 gives m = 123 / 31 = 3 and n = 123 % 31 + 1 = 31.
            int m = (g + k - 7 * l + 114) / 31;
            int n = (g + k - 7 * l + 114) % 31 + 1;

            return new DateTime(year, m, n);
        }

        /// <summary>
        /// Registry entry pairing a theme key and menu label with the factory that builds its
        /// animation settings for a given appearance; the default factory returns default settings.
        /// </summary>
        private sealed class ThemeDefinition
        {
            public string Name { get; set; } = "";
            public string DisplayName { get; set; } = "";
            public Func<ElementTheme, AnimatedBackgroundAnimationSettings> Factory { get; set; } = _ => new();
        }

        /// <summary>
        /// Returns the previous value at the given index, which for the window-procedure slot is
        /// the old procedure that HookWndProc keeps.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr newProc);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Managed shape of a Win32 window procedure; WndProc must match it so its function pointer
        /// can be installed in place of the native one.
        /// </summary>
        private delegate IntPtr WndProcDelegate(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
