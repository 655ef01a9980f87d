/*
 * Builds and runs a flyout for editing a grid's column filters. Each filter is one row with a
 * remove button, a column picker, a comparison drop-down and one or two value editors. Rows start
 * from the owner's active rules, plus a row for the column the flyout was opened from. The
 * comparison options and editor kinds follow the column's property type and the chosen comparison.
 * Rules are read back from the editors and handed to the owner's ApplyColumnFiltersFromFlyout on
 * Apply, on Enter, or when the flyout is light-dismissed. The flags _isRebuilding,
 * _suppressClosedApplyOnce and _reopenAfterClose decide what the Closed handler does, so that
 * rebuilding, re-anchoring or an explicit apply never causes a second or premature apply.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.System;
using Windows.UI.Core;
using WinUI.TableView;

namespace Velrero.Client.Controls.DataGridView;

public sealed partial class FilterFlyout : Flyout
{
    /// <summary>
    /// Package folder for the comparison icons; CreateComparisonSvgSource appends an option's
    /// IconPath, such as "contains.svg".
    /// </summary>
    private const string FilterIconsBaseUri = "ms-appx:///Assets/Icons/FilterOperators/";
    private const double ComparisonIconWidth = 24;
    private const double ComparisonIconHeight = 16;
    /// <summary>
    /// Shared height for every control in a row; text boxes override it in ApplyEditorLayout so
    /// wrapped text can grow the row.
    /// </summary>
    private const double FilterControlHeight = 28;
    private const double FilterControlFontSize = 12;
    /// <summary>
    /// The five grid column widths are 32, 178, 42, 110 and 110, in the same order as the controls
    /// AddRow places at column indexes 0 to 4.
    /// </summary>
    private const double RemoveButtonWidth = 32;
    private const double ColumnComboWidth = 178;
    private const double ComparisonButtonWidth = 42;
    private const double ValueEditorWidth = 110;
    /// <summary>
    /// Width used when a single value editor spans both value columns, which is every comparison
    /// except Between.
    /// </summary>
    private const double ValueEditorFullWidth = 224;
    /// <summary>
    /// Value editors have no border at rest and show only a bottom line while focused; the GotFocus
    /// and LostFocus handlers switch between these two values.
    /// </summary>
    private static readonly Thickness ValueEditorBorderThickness = new(0);
    private static readonly Thickness FocusedValueEditorBorderThickness = new(0, 0, 0, 1);
    /// <summary>
    /// Separators for multi-value text. A space is not one, so "new york, paris" yields the two
    /// tokens "new york" and "paris".
    /// </summary>
    private static readonly char[] _tokenSeparators = [',', '\r', '\n', '\t'];
    /// <summary>
    /// Kept in step with RowsPanel.Children: every RowUi's Root is in the panel, so adding or
    /// removing a row must touch both collections.
    /// </summary>
    private readonly List<RowUi> _rows = [];

    /// <summary>
    /// True while rows are being torn down or recreated, or while a re-anchor is in progress. While
    /// set, column changes and comparison clicks are ignored, and a close does not apply filters.
    /// </summary>
    private bool _isRebuilding;
    /// <summary>
    /// Set by ApplyAndClose so that the Closed event raised by its own Hide does not apply the same
    /// rules a second time.
    /// </summary>
    private bool _suppressClosedApplyOnce;

    /// <summary>
    /// Null until Show is called and again after ReleaseOwner; most methods do nothing while it is
    /// null.
    /// </summary>
    private DataGridView? _owner;
    private DataGridView.Column? _anchorColumn;
    /// <summary>
    /// These three fields carry a re-anchor request across the asynchronous close;
    /// FilterFlyout_Closed consumes and clears them.
    /// </summary>
    private bool _reopenAfterClose;
    private DataGridView.Column? _pendingAnchorColumn;
    private bool _pendingPreferRightEdge;
    /// <summary>
    /// One list instance is the ItemsSource of every row's column combo. It is replaced on each
    /// rebuild and cleared on release.
    /// </summary>
    private List<DataGridView.Column> _availableColumns = [];

    public FilterFlyout()
    {
        InitializeComponent();

        Placement = FlyoutPlacementMode.Bottom;
        // Every way of closing passes through this handler, including light dismiss, Hide from
        // Apply, and the hide that precedes a re-anchor.
        Closed += FilterFlyout_Closed;
    }

    /// <summary>
    /// Records the owner and anchor, then either shows at once or, if already open, hides first and
    /// lets the Closed handler show again at the new column.
    /// </summary>
    public void Show(DataGridView.Column column, bool preferRightEdge = false)
    {
        _owner = column.Root;
        _anchorColumn = column;

        // Set only once, from the owner, so that ShowAt has a root to place the flyout in.
        if (XamlRoot == null)
            XamlRoot = _owner.XamlRoot;

        // If already open, reopen at the new anchor instead of only rebuilding the same flyout.
        if (IsOpen)
        {
            // The reopen branch of the Closed handler returns without applying, so edits in the
            // old rows are not sent to the owner. The reopened flyout is rebuilt from the owner's
            // active rules.
            _isRebuilding = true;
            _pendingAnchorColumn = column;
            _pendingPreferRightEdge = preferRightEdge;
            _reopenAfterClose = true;
            Hide();
            return;
        }

        ShowAtAnchor(column, preferRightEdge);
    }

    /// <summary>
    /// Rebuilds the rows, measures the content, and centers the flyout under the column, clamped to
    /// 10 px from both edges of the owner. Example: LeftOnScreen 600, Width 100, flyout width 500,
    /// owner width 1000 gives pos 600+50-250=400 and maxLeft 1000-500-10=490. The clamp keeps 400,
    /// and the anchor point is 400+250=650. With preferRightEdge it becomes 490+250=740.
    /// </summary>
    private void ShowAtAnchor(DataGridView.Column column, bool preferRightEdge)
    {
        RebuildRows();

        FrameworkElement? content = Content as FrameworkElement;
        // 500 is a minimum width; wider measured content wins.
        double flyoutWidth = 500;
        if (content is not null)
        {
            // Measured with unbounded space so that DesiredSize reports the content's natural
            // width, not a width limited by the current window.
            content.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            flyoutWidth = Math.Max(flyoutWidth, content.DesiredSize.Width);
        }

        // Floor of 1 keeps the clamping arithmetic meaningful when the owner is missing or not yet
        // laid out.
        double rootWidth = Math.Max(_owner?.ActualWidth ?? 1, 1);

        double pos = column.LeftOnScreen + (column.Width * 0.5) - (flyoutWidth * 0.5);
        double maxLeft = rootWidth - flyoutWidth - 10;
        // When the owner is narrower than the flyout plus 20 px, maxLeft would fall below the
        // minimum of 10, and Math.Clamp throws if min exceeds max. Raising it keeps the call valid
        // and pins the flyout at 10.
        if (maxLeft < 10) maxLeft = 10;

        double clampedPos = Math.Clamp(pos, 10, maxLeft);
        if (preferRightEdge)
            clampedPos = maxLeft;

        // The point passed to ShowAt is the intended horizontal center of the flyout; vertically
        // it sits 8 px below the header.
        double anchorXOffset = clampedPos + (flyoutWidth * 0.5);
        FlyoutShowOptions options = new()
        {
            Position = new Windows.Foundation.Point(anchorXOffset, (_owner?.HeaderHeight ?? 0) + 8),
            ShowMode = FlyoutShowMode.Transient,
            Placement = FlyoutPlacementMode.Bottom
        };

        if (_owner is not null)
            ShowAt(_owner, options);
    }

    /// <summary>
    /// Recreates all rows from the owner's state: one row per active rule whose column is
    /// available, then a row for the anchor column if none matched, then a single default row if
    /// the list is still empty.
    /// </summary>
    private void RebuildRows()
    {
        if (_owner is null)
            return;

        _isRebuilding = true;
        RowsPanel.Children.Clear();
        _rows.Clear();

        // Hidden columns are left out and the rest are ordered by Index. Active rules that name a
        // hidden or unknown column get no row here.
        _availableColumns = _owner.GetFilterColumns()
            .Where(c => !c.IsHiden)
            .OrderBy(c => c.Index)
            .ToList();

        // Keep all active filters visible/editable in this popup.
        foreach (DataGridView.FilterRule rule in _owner.GetActiveFilterRules())
        {
            // Rule column names are matched without regard to case; the first match is used.
            DataGridView.Column? source = _availableColumns.FirstOrDefault(c => c.Name.Equals(rule.ColumnName, StringComparison.OrdinalIgnoreCase));
            if (source is not null)
                AddRow(source, rule);
        }

        // If opened from a specific header, ensure that column has an editable row.
        if (_anchorColumn is not null && !_rows.Any(r => (r.ColumnCombo.SelectedItem as DataGridView.Column)?.Name == _anchorColumn.Name))
            AddRow(_anchorColumn, rule: null);

        // Popup must always contain at least one filter row.
        if (_rows.Count == 0)
            AddRow(_availableColumns.FirstOrDefault(), null);

        // Cleared only after every row exists. AddRow still configures each row by calling
        // ConfigureRow directly, since the SelectionChanged handler is skipped during the rebuild.
        _isRebuilding = false;
    }

    /// <summary>
    /// Builds one filter row and registers it in both RowsPanel and _rows. It hooks the events,
    /// selects the column and then configures the comparison and editors. The SelectionChanged
    /// handler is attached before SelectedItem is set. Outside a rebuild that assignment can
    /// configure the row once without the rule, and the explicit ConfigureRow call afterwards is
    /// the one that carries the rule.
    /// </summary>
    private void AddRow(DataGridView.Column? selectedColumn, DataGridView.FilterRule? rule)
    {
        // With no columns there is nothing to select, so no row is created.
        if (_availableColumns.Count == 0)
            return;

        Grid root = new()
        {
            ColumnSpacing = 0,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            BorderBrush = (Brush)Application.Current.Resources["ControlElevationBorderBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"]
        };

        ColumnDefinition removeColumn = new()
        {
            Width = new GridLength(RemoveButtonWidth)
        };

        ColumnDefinition nameColumn = new()
        {
            Width = new GridLength(ColumnComboWidth)
        };

        ColumnDefinition comparisonColumn = new()
        {
            Width = new GridLength(ComparisonButtonWidth)
        };

        ColumnDefinition valueColumn = new()
        {
            Width = new GridLength(ValueEditorWidth)
        };

        ColumnDefinition value2Column = new()
        {
            Width = new GridLength(ValueEditorWidth)
        };

        root.ColumnDefinitions.Add(removeColumn);
        root.ColumnDefinitions.Add(nameColumn);
        root.ColumnDefinitions.Add(comparisonColumn);
        root.ColumnDefinitions.Add(valueColumn);
        root.ColumnDefinitions.Add(value2Column);

        Button removeButton = new()
        {
            Content = new FontIcon { Glyph = "\uE894", FontSize = 10, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center },
            Style = (Style)Application.Current.Resources["SubtleButtonStyle"],
            Foreground = (Brush)Application.Current.Resources["SystemFillColorCriticalBrush"],
            Width = RemoveButtonWidth,
            Height = FilterControlHeight,
            MinHeight = FilterControlHeight,
            MaxHeight = FilterControlHeight,
            FontSize = FilterControlFontSize,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center,
            CornerRadius = new CornerRadius(0)
        };

        // Shows each column's Title while SelectedItem holds the Column object itself; the other
        // methods read the row's column from SelectedItem.
        ComboBox nameComboBox = new()
        {
            ItemsSource = _availableColumns,
            DisplayMemberPath = "Title",
            Height = FilterControlHeight,
            MinHeight = FilterControlHeight,
            MaxHeight = FilterControlHeight,
            FontSize = FilterControlFontSize,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(0)
        };

        // Its content (the icon of the selected comparison) and its menu are supplied later by
        // ConfigureComparisonMenu and SetSelectedComparison.
        DropDownButton comparisonButton = new()
        {
            Width = ComparisonButtonWidth,
            Height = FilterControlHeight,
            MinHeight = FilterControlHeight,
            MaxHeight = FilterControlHeight,
            FontSize = FilterControlFontSize,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Style = (Style)Application.Current.Resources["SubtleButtonStyle"],
            Padding = new Thickness(0),
            CornerRadius = new CornerRadius(0)
        };

        ContentControl valueHost = new()
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Width = ValueEditorWidth
        };

        // Second value host for the upper bound of Between; collapsed until that comparison is
        // chosen.
        ContentControl valueHost2 = new()
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Width = ValueEditorWidth,
            Visibility = Visibility.Collapsed
        };

        Grid.SetColumn(removeButton, 0);
        Grid.SetColumn(nameComboBox, 1);
        Grid.SetColumn(comparisonButton, 2);
        Grid.SetColumn(valueHost, 3);
        Grid.SetColumn(valueHost2, 4);

        root.Children.Add(removeButton);
        root.Children.Add(nameComboBox);
        root.Children.Add(comparisonButton);
        root.Children.Add(valueHost);
        root.Children.Add(valueHost2);

        RowsPanel.Children.Add(root);

        // The controls are fixed for the row's lifetime; the comparison and the editors are
        // swapped in later.
        RowUi row = new()
        {
            Root = root,
            ColumnCombo = nameComboBox,
            ComparisonButton = comparisonButton,
            ValueHost = valueHost,
            ValueHost2 = valueHost2
        };

        _rows.Add(row);

        // A user-picked column resets the row. ConfigureRow runs without a rule, so the comparison
        // returns to the type's first option and the editors start empty.
        nameComboBox.SelectionChanged += (_, _) =>
        {
            if (_isRebuilding)
                return;

            ConfigureRow(row);
        };

        // If the last row is removed, a blank row for the anchor column (or the first column)
        // replaces it.
        removeButton.Click += (_, _) =>
        {
            RowsPanel.Children.Remove(row.Root);
            _rows.Remove(row);

            if (_rows.Count == 0)
                AddRow(_anchorColumn ?? _availableColumns.FirstOrDefault(), null);
        };

        // A null column falls back to the first available column, so a row always starts with a
        // selection.
        nameComboBox.SelectedItem = selectedColumn ?? _availableColumns.FirstOrDefault();

        // Populate row with the active filter values for the selected column/operator.
        ConfigureRow(row, rule);
    }

    /// <summary>
    /// Derives the comparison list from the selected column's property type and picks the option
    /// that matches existingRule.Comparison, else the first one. It then builds the menu and the
    /// editors, seeding them with the rule's values. With no column it clears every part of the
    /// row.
    /// </summary>
    private void ConfigureRow(RowUi row, DataGridView.FilterRule? existingRule = null)
    {
        DataGridView.Column? source = row.ColumnCombo.SelectedItem as DataGridView.Column;
        if (source is null)
        {
            row.SelectedComparison = null;
            row.ComparisonButton.Content = null;
            row.ComparisonButton.Flyout = null;
            row.ValueHost.Content = null;
            row.ValueHost2.Content = null;
            row.ValueHost2.Visibility = Visibility.Collapsed;
            row.ValueEditor = null;
            row.ValueEditor2 = null;
            return;
        }

        List<ComparisonOption> options = GetComparisonOptions(source.PropertyInfo.PropertyType);
        // A rule whose comparison is not offered for the type falls back to the first option; for
        // example, a bool column offers only Equals.
        ComparisonOption selected = options.FirstOrDefault(x => existingRule is not null && x.Value == existingRule.Comparison) ?? options.FirstOrDefault();

        ConfigureComparisonMenu(row, options, selected);

        // The menu must be configured first, because RebuildValueEditors reads
        // row.SelectedComparison to choose the editor kind.
        object? initialValue = NormalizeInitialValueForEditor(source.PropertyInfo.PropertyType, existingRule);
        RebuildValueEditors(row, initialValue, existingRule?.ValueTo);
    }

    /// <summary>
    /// Returns the rule's value for the editor, except that a bool-column IsEmpty rule becomes a
    /// BooleanFilterValue. Example: Value "yes" becomes Empty; Value false, null or an unrecognized
    /// string becomes NotEmpty. Bool columns offer only Equals, so that value then selects the
    /// matching entry in the four-option bool combo.
    /// </summary>
    private static object? NormalizeInitialValueForEditor(Type propertyType, DataGridView.FilterRule? rule)
    {
        if (rule is null)
            return null;

        // For bool columns, represent IsEmpty as "Empty" or "Not empty" from the stored yes/no flag.
        if (IsBoolType(propertyType) && rule.Comparison == DataGridView.FilterComparison.IsEmpty)
        {
            return TryReadBool(rule.Value, out bool b) && b
                ? DataGridView.BooleanFilterValue.Empty
                : DataGridView.BooleanFilterValue.NotEmpty;
        }

        return rule.Value;
    }

    /// <summary>
    /// Replaces the row's editor or editors to suit the current column and comparison. It sizes the
    /// hosts first, then creates editors at the host width and attaches the Enter handling.
    /// Nullable types are unwrapped so that int? and int get the same editor.
    /// </summary>
    private void RebuildValueEditors(RowUi row, object? initialValue, object? initialValueTo)
    {
        DataGridView.Column? source = row.ColumnCombo.SelectedItem as DataGridView.Column;
        if (source is null)
        {
            ConfigureValueHostsLayout(row, isBetween: false);
            row.ValueHost.Content = null;
            row.ValueHost2.Content = null;
            row.ValueHost2.Visibility = Visibility.Collapsed;
            row.ValueEditor = null;
            row.ValueEditor2 = null;
            return;
        }

        Type propertyType = Nullable.GetUnderlyingType(source.PropertyInfo.PropertyType) ?? source.PropertyInfo.PropertyType;
        bool isBetween = IsBetweenSelected(row);

        ConfigureValueHostsLayout(row, isBetween);

        // The editor's width is taken from ValueHost, so ConfigureValueHostsLayout must have run
        // before this line.
        row.ValueEditor = CreateValueEditor(propertyType, row.SelectedComparison?.Value, initialValue, isBetween ? "From" : "Value");
        ApplyEditorLayout(row.ValueEditor, row.ValueHost.Width);
        row.ValueHost.Content = row.ValueEditor;
        AttachValueEditorHandlers(row.ValueEditor);

        if (isBetween)
        {
            // Passing a null comparison means the upper-bound editor is always the plain
            // type-based editor, never the IsEmpty or multi-value text editor.
            row.ValueEditor2 = CreateValueEditor(propertyType, null, initialValueTo, "To");
            ApplyEditorLayout(row.ValueEditor2, row.ValueHost2.Width);
            row.ValueHost2.Content = row.ValueEditor2;
            row.ValueHost2.Visibility = Visibility.Visible;
            AttachValueEditorHandlers(row.ValueEditor2);
        }
        else
        {
            row.ValueHost2.Content = null;
            row.ValueHost2.Visibility = Visibility.Collapsed;
            row.ValueEditor2 = null;
        }
    }

    /// <summary>
    /// For Between, both hosts are fixed at 110 px in columns 3 and 4. Otherwise the first host
    /// spans both columns at 224 px and the second is pinned to zero width. Width, MinWidth and
    /// MaxWidth are all set so the grid cannot stretch or shrink them.
    /// </summary>
    private static void ConfigureValueHostsLayout(RowUi row, bool isBetween)
    {
        Grid.SetColumn(row.ValueHost, 3);
        Grid.SetColumn(row.ValueHost2, 4);

        if (isBetween)
        {
            Grid.SetColumnSpan(row.ValueHost, 1);
            row.ValueHost.Width = ValueEditorWidth;
            row.ValueHost.MinWidth = ValueEditorWidth;
            row.ValueHost.MaxWidth = ValueEditorWidth;

            row.ValueHost2.Width = ValueEditorWidth;
            row.ValueHost2.MinWidth = ValueEditorWidth;
            row.ValueHost2.MaxWidth = ValueEditorWidth;
            return;
        }

        Grid.SetColumnSpan(row.ValueHost, 2);
        row.ValueHost.Width = ValueEditorFullWidth;
        row.ValueHost.MinWidth = ValueEditorFullWidth;
        row.ValueHost.MaxWidth = ValueEditorFullWidth;

        row.ValueHost2.Width = 0;
        row.ValueHost2.MinWidth = 0;
        row.ValueHost2.MaxWidth = 0;
    }

    /// <summary>
    /// Fixes an editor's width to its host's. Text boxes get automatic height and no height cap, so
    /// wrapped multi-value text makes the row taller; other editors are held at 28 px.
    /// </summary>
    private static void ApplyEditorLayout(FrameworkElement? editor, double width)
    {
        if (editor is null)
            return;

        editor.HorizontalAlignment = HorizontalAlignment.Left;
        editor.Width = width;
        editor.MinWidth = width;
        editor.MaxWidth = width;
        editor.MinHeight = FilterControlHeight;
        if (editor is TextBox textBox)
        {
            textBox.Height = double.NaN;
            textBox.MaxHeight = double.PositiveInfinity;
        }
        else
        {
            editor.Height = FilterControlHeight;
            editor.MaxHeight = FilterControlHeight;
        }

        if (editor is Control control)
        {
            control.FontSize = FilterControlFontSize;
            control.CornerRadius = new CornerRadius(0);
            ConfigureValueEditorBorder(control);
        }
    }

    /// <summary>
    /// Turns off the system focus rectangle and overrides focused-state theme resources locally.
    /// With the focus handlers, the only focus cue is a 1 px bottom border.
    /// </summary>
    private static void ConfigureValueEditorBorder(Control control)
    {
        control.UseSystemFocusVisuals = false;
        control.BorderThickness = ValueEditorBorderThickness;
        control.Resources["TextControlBorderThemeThicknessFocused"] = FocusedValueEditorBorderThickness;
        control.Resources["ComboBoxBackgroundBorderBrushFocused"] = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        control.GotFocus += ValueEditor_GotFocus;
        control.LostFocus += ValueEditor_LostFocus;
    }

    private static void ValueEditor_GotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is Control control)
            control.BorderThickness = FocusedValueEditorBorderThickness;
    }

    private static void ValueEditor_LostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is Control control)
            control.BorderThickness = ValueEditorBorderThickness;
    }


    /// <summary>
    /// Builds a new menu for the row with one item per option, each showing its label and icon. A
    /// click selects that option for this row. The optional item style is looked up in the flyout
    /// content's resources and skipped when absent.
    /// </summary>
    private void ConfigureComparisonMenu(RowUi row, IReadOnlyList<ComparisonOption> options, ComparisonOption? selected)
    {
        MenuFlyout menu = new()
        {
            Placement = FlyoutPlacementMode.Bottom
        };

        Style? menuFlyoutItemStyle = null;
        if ((Content as FrameworkElement)?.Resources.TryGetValue("ComparisonMenuFlyoutItemStyle", out object? style) == true)
            menuFlyoutItemStyle = style as Style;

        foreach (ComparisonOption option in options)
        {
            ComparisonOption selectedOption = option;

            MenuFlyoutItem item = new()
            {
                Text = selectedOption.Label,
                Icon = new ImageIcon
                {
                    Source = CreateComparisonSvgSource(selectedOption.IconPath),
                    Width = ComparisonIconWidth,
                    Height = ComparisonIconHeight
                }
            };

            if (menuFlyoutItemStyle is not null)
                item.Style = menuFlyoutItemStyle;

            item.Click += (_, _) => OnComparisonSelected(row, selectedOption);

            menu.Items.Add(item);
        }

        row.ComparisonButton.Flyout = menu;
        // When options is empty this passes null, which disables the button.
        SetSelectedComparison(row, selected ?? options.FirstOrDefault());
    }

    /// <summary>
    /// Stores the option and shows its icon and tooltip on the button. A null option clears the
    /// content and tooltip and disables the button, so no comparison can be picked.
    /// </summary>
    private void SetSelectedComparison(RowUi row, ComparisonOption? option)
    {
        row.SelectedComparison = option;
        if (option is null)
        {
            row.ComparisonButton.Content = null;
            row.ComparisonButton.IsEnabled = false;
            ToolTipService.SetToolTip(row.ComparisonButton, null);
            return;
        }

        row.ComparisonButton.IsEnabled = true;
        row.ComparisonButton.Content = new Image
        {
            Width = ComparisonIconWidth,
            Height = ComparisonIconHeight,
            Source = CreateComparisonSvgSource(option.IconPath)
        };
        ToolTipService.SetToolTip(row.ComparisonButton, option.Label);
    }

    /// <summary>
    /// A new image source is created on each call, for both the menu items and the button content.
    /// </summary>
    private static SvgImageSource CreateComparisonSvgSource(string iconPath)
    {
        return new SvgImageSource(new Uri(FilterIconsBaseUri + iconPath));
    }

    /// <summary>
    /// Reads the current editor values before rebuilding so they carry over into the new editor
    /// kind. Example: switching Equals with "5" to Between puts "5" in From and leaves To empty,
    /// because ValueEditor2 was null. Switching "Is one of" with a, b to Equals keeps only "a", via
    /// NormalizeSingleValue. Choosing the option already selected does nothing.
    /// </summary>
    private void OnComparisonSelected(RowUi row, ComparisonOption selectedOption)
    {
        if (_isRebuilding)
            return;

        if (row.SelectedComparison?.Value == selectedOption.Value)
            return;

        var propertyType = (row.ColumnCombo.SelectedItem as DataGridView.Column)?.PropertyInfo.PropertyType;
        object? oldValue = null;
        object? oldValueTo = null;

        if (propertyType is not null)
        {
            oldValue = ReadEditorValue(row.ValueEditor, propertyType);
            oldValueTo = ReadEditorValue(row.ValueEditor2, propertyType);
        }

        SetSelectedComparison(row, selectedOption);
        RebuildValueEditors(row, oldValue, oldValueTo);
    }

    /// <summary>
    /// Picks the editor in a fixed order: IsEmpty gives a Yes/No combo, the multi-value comparisons
    /// give a comma-separated text box, and otherwise the editor follows the type (bool, enum,
    /// date, time, then plain text). propertyType arrives already unwrapped from Nullable.
    /// </summary>
    private FrameworkElement CreateValueEditor(Type propertyType, DataGridView.FilterComparison? comparison, object? initialValue, string placeholderText)
    {
        if (comparison == DataGridView.FilterComparison.IsEmpty)
            return CreateIsEmptyEditor(initialValue);

        if (IsMultiValueComparison(comparison))
            return CreateTextEditor(FormatMultiValueText(initialValue), "Enter values separated by comma or line break", isMultiValue: true);

        // Collapses a list value to its first non-blank item, so a single-value editor can show
        // something after a switch from a multi-value comparison.
        object? singleInitial = NormalizeSingleValue(initialValue);
        if (propertyType == typeof(bool))
        {
            // A BooleanFilterValue selects its own option and a plain bool maps to True or False.
            // Any other value leaves nothing selected, which reads back as null, so the row is
            // skipped when rules are built.
            List<BoolOption> options =
            [
                new BoolOption(DataGridView.BooleanFilterValue.True, "True"),
                new BoolOption(DataGridView.BooleanFilterValue.False, "False"),
                new BoolOption(DataGridView.BooleanFilterValue.Empty, "Empty"),
                new BoolOption(DataGridView.BooleanFilterValue.NotEmpty, "Not empty")
            ];

            ComboBox combo = new()
            {
                DisplayMemberPath = "Label",
                ItemsSource = options
            };

            // Extra options allow explicit null filtering.
            if (singleInitial is DataGridView.BooleanFilterValue dgvBool)
                combo.SelectedItem = options.FirstOrDefault(x => Equals(x.Value, dgvBool));
            else if (singleInitial is bool b)
            {
                DataGridView.BooleanFilterValue optionValue = b
                    ? DataGridView.BooleanFilterValue.True
                    : DataGridView.BooleanFilterValue.False;
                combo.SelectedItem = options.FirstOrDefault(x => Equals(x.Value, optionValue));
            }

            return combo;
        }

        if (propertyType.IsEnum)
        {
            // "Any" carries a null value; ReadEditorValue returns null for it, so choosing Any
            // produces no rule for the row.
            List<EnumOption> options = [new EnumOption(null, "Any")];
            options.AddRange(Enum.GetValues(propertyType)
                .Cast<object>()
                .Select(v => new EnumOption(v, v.ToString() ?? string.Empty)));

            ComboBox combo = new()
            {
                DisplayMemberPath = "Label",
                ItemsSource = options
            };

            // A value that equals no enum member, such as a string carried over from a text
            // editor, leaves the combo with no selection.
            if (singleInitial is not null)
                combo.SelectedItem = options.FirstOrDefault(x => Equals(x.Value, singleInitial));
            else
                combo.SelectedIndex = 0;

            return combo;
        }

        // DateOnly values are shown at midnight; reading back keeps only the date part.
        if (propertyType == typeof(DateTime) || propertyType == typeof(DateOnly))
        {
            CalendarDatePicker datePicker = new()
            {
                PlaceholderText = placeholderText
            };

            // Dates use a dedicated control and are normalized on apply.
            if (singleInitial is DateOnly d0)
                datePicker.Date = new DateTimeOffset(d0.ToDateTime(TimeOnly.MinValue));
            else if (singleInitial is DateTime d1)
                datePicker.Date = new DateTimeOffset(d1);

            return datePicker;
        }

        // TimeOnly is shown through its TimeSpan; an explicitly null SelectedTime reads back as no
        // value.
        if (propertyType == typeof(TimeOnly) || propertyType == typeof(TimeSpan))
        {
            TimePicker timePicker = new();
            if (singleInitial is TimeOnly t0)
                timePicker.SelectedTime = t0.ToTimeSpan();
            else if (singleInitial is TimeSpan t1)
                timePicker.SelectedTime = t1;
            else
                timePicker.SelectedTime = null;

            return timePicker;
        }

        // Any other type is edited as text from the value's ToString, for example an int 5 shows
        // as "5".
        return CreateTextEditor(singleInitial?.ToString() ?? string.Empty, placeholderText, isMultiValue: false);
    }

    /// <summary>
    /// Yes/No editor holding real bool values. It defaults to Yes unless TryReadBool reads the
    /// initial value: "no" or false selects No, while null or unrecognized input selects Yes. The
    /// options[0] fallback keeps a selection in any case.
    /// </summary>
    private static ComboBox CreateIsEmptyEditor(object? initialValue)
    {
        List<BoolOption> options =
        [
            new BoolOption(true, "Yes"),
            new BoolOption(false, "No")
        ];

        ComboBox combo = new()
        {
            DisplayMemberPath = "Label",
            ItemsSource = options
        };

        bool shouldBeEmpty = true;
        if (TryReadBool(initialValue, out bool b))
            shouldBeEmpty = b;

        combo.SelectedItem = options.FirstOrDefault(x => Equals(x.Value, shouldBeEmpty)) ?? options[0];
        return combo;
    }

    /// <summary>
    /// Tag stores the multi-value flag, which ReadEditorValue later reads to decide between a token
    /// list and a single string. Line breaks are turned into ", " both here and on every text
    /// change.
    /// </summary>
    private static TextBox CreateTextEditor(string initialText, string placeholderText, bool isMultiValue)
    {
        TextBox textBox = new()
        {
            PlaceholderText = placeholderText,
            Text = NormalizeTextEditorLineBreaks(initialText),
            Tag = isMultiValue,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top
        };

        textBox.TextChanged += TextEditor_TextChanged;
        return textBox;
    }

    /// <summary>
    /// Rewrites text that contains line breaks and moves the caret to the same logical place.
    /// Example: "ab\nc" with the caret at 4 becomes "ab, c", and the normalized prefix "ab\nc" is 5
    /// long, so the caret goes to 5. Setting Text raises this event again, and the equality check
    /// below ends that second pass.
    /// </summary>
    private static void TextEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        string text = textBox.Text ?? string.Empty;
        string normalizedText = NormalizeTextEditorLineBreaks(text);
        if (text == normalizedText)
            return;

        int selectionStart = Math.Clamp(textBox.SelectionStart, 0, text.Length);
        int normalizedSelectionStart = NormalizeTextEditorLineBreaks(text[..selectionStart]).Length;

        textBox.Text = normalizedText;
        textBox.SelectionStart = Math.Min(normalizedSelectionStart, normalizedText.Length);
        textBox.SelectionLength = 0;
    }

    /// <summary>
    /// Each run of consecutive CR and LF characters becomes one ", ", so "a\r\n\r\nb" turns into
    /// "a, b".
    /// </summary>
    private static string NormalizeTextEditorLineBreaks(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        StringBuilder sb = new(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c is '\r' or '\n')
            {
                sb.Append(", ");
                while (i + 1 < text.Length && (text[i + 1] is '\r' or '\n'))
                    i++;
                continue;
            }

            sb.Append(c);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Turns a stored value into editor text. A string is kept as is, because string is itself an
    /// IEnumerable and would otherwise be split into characters. Other sequences become their
    /// trimmed, non-blank items joined by ", ", so a, blank, null and " b " give "a, b".
    /// </summary>
    private static string FormatMultiValueText(object? value)
    {
        if (value is null)
            return string.Empty;

        if (value is string s)
            return s;

        if (value is IEnumerable values)
        {
            List<string> tokens = [];
            foreach (object? v in values)
                AddNormalizedToken(tokens, Convert.ToString(v));

            return tokens.Count == 0 ? string.Empty : string.Join(", ", tokens);
        }

        return Convert.ToString(value) ?? string.Empty;
    }

    /// <summary>
    /// Splits on comma, tab, CR and LF, drops empty entries and trims, so "a, b\n,c" gives a, b and
    /// c.
    /// </summary>
    private static List<string> ParseMultiValueText(string input)
    {
        List<string> result = [];

        if (string.IsNullOrWhiteSpace(input))
            return result;

        string[] tokens = input.Split(_tokenSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (string token in tokens)
            AddNormalizedToken(result, token);

        return result;
    }

    /// <summary>
    /// A string passes through unchanged before the IEnumerable check. For other sequences the
    /// result is the first non-blank item as trimmed text, not in its original type: null, " ", 42
    /// gives the string "42".
    /// </summary>
    private static object? NormalizeSingleValue(object? value)
    {
        if (value is null)
            return null;

        if (value is string)
            return value;

        if (value is IEnumerable values)
        {
            foreach (object? item in values)
            {
                if (item is null)
                    continue;

                string? text = Convert.ToString(item)?.Trim();
                if (!string.IsNullOrWhiteSpace(text))
                    return text;
            }

            return null;
        }

        return value;
    }

    private static void AddNormalizedToken(ICollection<string> target, string? value)
    {
        // Shared by formatting and parsing, so both drop whitespace-only entries in the same way.
        string? text = value?.Trim();
        if (string.IsNullOrWhiteSpace(text))
            return;

        target.Add(text);
    }

    private static bool TryReadBool(object? value, out bool result)
    {
        // Unify bool-like input across checkbox/combo/string values used by editors.
        if (value is bool b)
        {
            result = b;
            return true;
        }

        if (value is string s)
        {
            // Matching is case-insensitive after trimming; any other string, and any non-bool,
            // non-string value, reports false with result false.
            switch (s.Trim().ToLowerInvariant())
            {
                case "true":
                case "yes":
                case "1":
                case "y":
                    result = true;
                    return true;
                case "false":
                case "no":
                case "0":
                case "n":
                    result = false;
                    return true;
            }
        }

        result = false;
        return false;
    }

    private static bool IsBetweenSelected(RowUi row)
    {
        return row.SelectedComparison?.Value == DataGridView.FilterComparison.Between;
    }

    private static bool IsBoolType(Type type)
    {
        Type propertyType = Nullable.GetUnderlyingType(type) ?? type;
        return propertyType == typeof(bool);
    }

    /// <summary>
    /// These five comparisons always use the comma-separated text editor, whatever the column type.
    /// </summary>
    private static bool IsMultiValueComparison(DataGridView.FilterComparison? comparison)
    {
        return comparison == DataGridView.FilterComparison.EqualsAny
            || comparison == DataGridView.FilterComparison.ContainsAny
            || comparison == DataGridView.FilterComparison.NotContainsAny
            || comparison == DataGridView.FilterComparison.StartsWithAny
            || comparison == DataGridView.FilterComparison.EndsWithAny;
    }

    /// <summary>
    /// Chooses the comparisons offered for a type, checked in the order string, bool, enum or Guid,
    /// range-comparable, then everything else. The first entry of each list is the default for new
    /// rows: Contains for strings and the fallback, Equals otherwise. Between appears only for
    /// range-comparable types.
    /// </summary>
    private static List<ComparisonOption> GetComparisonOptions(Type type)
    {
        Type propertyType = Nullable.GetUnderlyingType(type) ?? type;

        if (propertyType == typeof(string))
        {
            return
            [
                new ComparisonOption(DataGridView.FilterComparison.Contains, "Contains", "contains.svg"),
                new ComparisonOption(DataGridView.FilterComparison.ContainsAny, "Contains one of", "contains_any.svg"),
                new ComparisonOption(DataGridView.FilterComparison.NotContainsAny, "Not Contains Any", "not_contains_any.svg"),
                new ComparisonOption(DataGridView.FilterComparison.StartsWith, "Starts with", "starts_with.svg"),
                new ComparisonOption(DataGridView.FilterComparison.StartsWithAny, "Starts with one of", "starts_with_any.svg"),
                new ComparisonOption(DataGridView.FilterComparison.EndsWith, "Ends with", "ends_with.svg"),
                new ComparisonOption(DataGridView.FilterComparison.EndsWithAny, "Ends with one of", "ends_with_any.svg"),
                new ComparisonOption(DataGridView.FilterComparison.Equals, "Equals", "equals.svg"),
                new ComparisonOption(DataGridView.FilterComparison.EqualsAny, "Is one of", "equals_any.svg"),
                new ComparisonOption(DataGridView.FilterComparison.NotEquals, "Does not equal", "not_equals.svg"),
                new ComparisonOption(DataGridView.FilterComparison.IsEmpty, "Is empty", "is_empty.svg")
            ];
        }

        if (propertyType == typeof(bool))
        {
            return
            [
                new ComparisonOption(DataGridView.FilterComparison.Equals, "Equals", "equals.svg")
            ];
        }

        if (propertyType.IsEnum || propertyType == typeof(Guid))
        {
            return
            [
                new ComparisonOption(DataGridView.FilterComparison.Equals, "Equals", "equals.svg"),
                new ComparisonOption(DataGridView.FilterComparison.EqualsAny, "Is one of", "equals_any.svg"),
                new ComparisonOption(DataGridView.FilterComparison.NotEquals, "Does not equal", "not_equals.svg"),
                new ComparisonOption(DataGridView.FilterComparison.IsEmpty, "Is empty", "is_empty.svg")
            ];
        }

        if (DataGridView.IsRangeComparableType(propertyType))
        {
            return
            [
                new ComparisonOption(DataGridView.FilterComparison.Equals, "Equals", "equals.svg"),
                new ComparisonOption(DataGridView.FilterComparison.EqualsAny, "Is one of", "equals_any.svg"),
                new ComparisonOption(DataGridView.FilterComparison.NotEquals, "Does not equal", "not_equals.svg"),
                new ComparisonOption(DataGridView.FilterComparison.GreaterThan, "Greater than", "greater_than.svg"),
                new ComparisonOption(DataGridView.FilterComparison.GreaterOrEqual, "Greater than or equal", "greater_or_equal.svg"),
                new ComparisonOption(DataGridView.FilterComparison.LessThan, "Less than", "less_than.svg"),
                new ComparisonOption(DataGridView.FilterComparison.LessOrEqual, "Less than or equal", "less_or_equal.svg"),
                new ComparisonOption(DataGridView.FilterComparison.Between, "Between", "between.svg"),
                new ComparisonOption(DataGridView.FilterComparison.IsEmpty, "Is empty", "is_empty.svg")
            ];
        }

        return
        [
            new ComparisonOption(DataGridView.FilterComparison.Contains, "Contains", "contains.svg"),
            new ComparisonOption(DataGridView.FilterComparison.Equals, "Equals", "equals.svg"),
            new ComparisonOption(DataGridView.FilterComparison.EqualsAny, "Is one of", "equals_any.svg"),
            new ComparisonOption(DataGridView.FilterComparison.NotEquals, "Does not equal", "not_equals.svg"),
            new ComparisonOption(DataGridView.FilterComparison.IsEmpty, "Is empty", "is_empty.svg")
        ];
    }

    /// <summary>
    /// Converts an editor's state into a filter value. Null means "no value", and
    /// BuildRulesFromRows skips such rows. Text editors return the trimmed string whatever the
    /// column type, so " 42 " in an int column gives "42". Multi-value text returns a list of
    /// strings, or null when no tokens remain.
    /// </summary>
    private object? ReadEditorValue(FrameworkElement? editor, Type propertyType)
    {
        Type type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

        if (editor is ComboBox combo)
        {
            // Both bool and enum editors use a ComboBox with sentinel option objects.
            if (combo.SelectedItem is BoolOption boolOption)
                return boolOption.Value;

            if (type == typeof(bool))
                return (combo.SelectedItem as BoolOption)?.Value;

            if (type.IsEnum)
                return (combo.SelectedItem as EnumOption)?.Value;

            // Fallback keeps old behavior for any custom combo source.
            return combo.SelectedItem;
        }

        if (editor is CalendarDatePicker datePicker)
        {
            if (datePicker.Date is not DateTimeOffset offset)
                return null;

            // The date picker's time of day and offset are dropped; only the calendar date is
            // kept.
            DateTime value = offset.Date;
            return type == typeof(DateOnly) ? DateOnly.FromDateTime(value) : value;
        }

        if (editor is TimePicker timePicker)
        {
            if (timePicker.SelectedTime is not TimeSpan t)
                return null;

            return type == typeof(TimeOnly) ? TimeOnly.FromTimeSpan(t) : t;
        }

        if (editor is TextBox textBox)
        {
            string? text = textBox.Text?.Trim();
            if (string.IsNullOrWhiteSpace(text))
                return null;

            bool isMultiValue = textBox.Tag is bool b && b;
            if (isMultiValue)
            {
                List<string> values = ParseMultiValueText(text);
                return values.Count == 0 ? null : values;
            }

            return text;
        }

        return null;
    }

    /// <summary>
    /// Builds one rule per complete row, in panel order. A row is skipped when it has no column, no
    /// comparison or no value; Between also needs its upper bound. Two rows for the same column
    /// each produce their own rule.
    /// </summary>
    private IReadOnlyList<DataGridView.FilterRule> BuildRulesFromRows()
    {
        List<DataGridView.FilterRule> rules = [];

        foreach (RowUi row in _rows)
        {
            DataGridView.Column? source = row.ColumnCombo.SelectedItem as DataGridView.Column;
            DataGridView.FilterComparison? comparison = row.SelectedComparison?.Value;

            if (source is null || !comparison.HasValue)
                continue;

            object? value = ReadEditorValue(row.ValueEditor, source.PropertyInfo.PropertyType);
            if (value is null)
                continue;

            if (comparison == DataGridView.FilterComparison.Between)
            {
                object? value2 = ReadEditorValue(row.ValueEditor2, source.PropertyInfo.PropertyType);
                if (value2 is null)
                    continue;

                rules.Add(new DataGridView.FilterRule(source.Name, comparison.Value, value, value2));
                continue;
            }

            rules.Add(new DataGridView.FilterRule(source.Name, comparison.Value, value, null));
        }

        return rules;
    }

    /// <summary>
    /// Text boxes use PreviewKeyDown so that Enter is caught before the AcceptsReturn text box
    /// inserts a line break.
    /// </summary>
    private void AttachValueEditorHandlers(FrameworkElement? editor)
    {
        if (editor is null)
            return;

        // Textbox applies on Enter.
        if (editor is TextBox textBox)
        {
            textBox.PreviewKeyDown += ValueEditor_KeyDown;
            return;
        }

        editor.KeyDown += ValueEditor_KeyDown;
    }

    private void ApplyCurrentFilters()
    {
        if (_owner is null)
            return;

        // The list may be empty when no row is complete; it is still passed to the owner.
        _owner.ApplyColumnFiltersFromFlyout(BuildRulesFromRows());
    }

    /// <summary>
    /// Applies first, then sets the suppress flag, then hides, so the Closed handler that follows
    /// consumes the flag instead of applying again.
    /// </summary>
    private void ApplyAndClose()
    {
        if (_owner is null)
            return;

        ApplyCurrentFilters();
        _suppressClosedApplyOnce = true;
        Hide();
    }

    /// <summary>
    /// Handles a close in one of four ways. A pending re-anchor is cleared and shown again. During
    /// a rebuild or after release nothing happens. After ApplyAndClose the one-time flag is
    /// consumed. Otherwise the rows are applied.
    /// </summary>
    private void FilterFlyout_Closed(object? sender, object? e)
    {
        if (_reopenAfterClose)
        {
            _reopenAfterClose = false;
            _suppressClosedApplyOnce = false;

            DataGridView.Column? pendingAnchor = _pendingAnchorColumn;
            bool pendingPreferRightEdge = _pendingPreferRightEdge;
            _pendingAnchorColumn = null;
            _pendingPreferRightEdge = false;
            // Reset before Show so the flag set while hiding does not linger, including when there
            // is no pending anchor to show.
            _isRebuilding = false;

            if (pendingAnchor is not null)
                Show(pendingAnchor, pendingPreferRightEdge);

            return;
        }

        if (_isRebuilding || _owner is null)
            return;

        if (_suppressClosedApplyOnce)
        {
            _suppressClosedApplyOnce = false;
            return;
        }

        // Closing via light dismiss still applies the current filter rows.
        ApplyCurrentFilters();
    }

    /// <summary>
    /// Detaches the flyout from its grid. _isRebuilding stays on during Hide so the resulting close
    /// applies nothing. All rows, columns and pending state are then cleared, and the flag is
    /// reset.
    /// </summary>
    internal void ReleaseOwner()
    {
        _isRebuilding = true;

        try
        {
            if (IsOpen)
                Hide();
        }
        catch
        {
            // Flyout zit mogelijk al gedetached.
        }

        RowsPanel.Children.Clear();
        _rows.Clear();
        _availableColumns.Clear();
        _owner = null;
        _anchorColumn = null;
        _pendingAnchorColumn = null;
        _pendingPreferRightEdge = false;
        _reopenAfterClose = false;
        _suppressClosedApplyOnce = false;
        _isRebuilding = false;
    }

    private void AddRuleButton_Click(object sender, RoutedEventArgs e)
    {
        // New rows start on the anchor column when the flyout was opened from one.
        AddRow(_anchorColumn ?? _availableColumns.FirstOrDefault(), null);
    }

    /// <summary>
    /// Removes every row and leaves one blank row. The owner sees the result only when the flyout
    /// is applied or closed.
    /// </summary>
    private void ClearRulesButton_Click(object sender, RoutedEventArgs e)
    {
        _isRebuilding = true;
        RowsPanel.Children.Clear();
        _rows.Clear();
        _isRebuilding = false;

        AddRow(_anchorColumn ?? _availableColumns.FirstOrDefault(), null);
    }

    private void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyAndClose();
    }

    /// <summary>
    /// Only Enter is handled. In a text box Enter always applies and closes. Other editors let
    /// Shift+Enter through to the control, and plain Enter applies and closes.
    /// </summary>
    private void ValueEditor_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Enter)
            return;

        if (sender is TextBox)
        {
            e.Handled = true;
            ApplyAndClose();
            return;
        }

        bool isShiftDown = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift).HasFlag(CoreVirtualKeyStates.Down);
        if (isShiftDown)
            return;

        e.Handled = true;
        ApplyAndClose();
    }

    private sealed class ComparisonOption(DataGridView.FilterComparison value, string label, string iconPath)
    {
        public DataGridView.FilterComparison Value { get; } = value;
        public string Label { get; } = label;
        public string IconPath { get; } = iconPath;
    }

    /// <summary>
    /// Value is an object so one type can hold plain bools (the Yes/No editor) or
    /// BooleanFilterValue entries (the bool-column editor).
    /// </summary>
    private sealed class BoolOption(object? value, string label)
    {
        public object? Value { get; } = value;
        public string Label { get; } = label;
    }

    /// <summary>
    /// A null Value is the "Any" entry.
    /// </summary>
    private sealed class EnumOption(object? value, string label)
    {
        public object? Value { get; } = value;
        public string Label { get; } = label;
    }

    /// <summary>
    /// Per-row state. The init-only controls stay the same while the comparison and editors are
    /// replaced by ConfigureRow, OnComparisonSelected and RebuildValueEditors; ValueEditor2 is
    /// non-null only for Between.
    /// </summary>
    private sealed class RowUi
    {
        public required Grid Root { get; init; }
        public required ComboBox ColumnCombo { get; init; }
        public required DropDownButton ComparisonButton { get; init; }
        public required ContentControl ValueHost { get; init; }
        public required ContentControl ValueHost2 { get; init; }
        public ComparisonOption? SelectedComparison { get; set; }
        public FrameworkElement? ValueEditor { get; set; }
        public FrameworkElement? ValueEditor2 { get; set; }
    }
}
