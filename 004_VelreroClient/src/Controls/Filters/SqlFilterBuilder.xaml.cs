/*
 * Lets the user build a WHERE-style filter out of rows, each row being a column choice, a
 * comparison and one or two value editors, and turns those rows into SQL text plus a table of
 * named parameters. SetColumns or the constructor builds the rows from default rules. Picking a
 * column rebuilds that row's comparison menu, and picking a comparison rebuilds its value editors.
 * The shared _isUpdating flag stops these steps from re-running while the code itself changes
 * selections. BuildSql reads every editor, ANDs the parenthesised clauses together and numbers the
 * parameters p0, p1 and so on. The Apply button, the Enter key and the Clear button only raise
 * FilterChanged, so listeners decide when to call BuildSql.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.System;
using CommunityToolkit.WinUI.Controls;

namespace Velrero.Client.Controls.Filters;

public sealed partial class SqlFilterBuilder : UserControl
{
	/// <summary>
	/// Minimum number of rows shown after a rebuild, even when fewer default rules exist, as long
	/// as MaxSegmentCount allows that many.
	/// </summary>
	private const int DefaultRowCount = 3;
	private const string FilterIconsBaseUri = "ms-appx:///Assets/Icons/FilterOperators/";
	private const double ComparisonIconWidth = 24;
	private const double ComparisonIconHeight = 16;
	private const double FilterControlHeight = 28;
	private const double FilterControlFontSize = 12;
	private const double RemoveButtonWidth = 32;
	private const double ColumnComboWidth = 140;
	private const double ComparisonButtonWidth = 42;
	private const double ValueEditorWidth = 110;
	/// <summary>
	/// Width used when a single editor spans both value columns (every comparison other than
	/// Between).
	/// </summary>
	private const double ValueEditorFullWidth = 224;
	private static readonly Thickness ValueEditorBorderThickness = new(0);
	/// <summary>
	/// Only a bottom border of 1 is shown while a value editor has focus; at rest the border is
	/// zero.
	/// </summary>
	private static readonly Thickness FocusedValueEditorBorderThickness = new(0, 0, 0, 1);

	/// <summary>
	/// Caps the number of rows, with a default of 6. Changing it trims extra rows at once through
	/// OnMaxSegmentCountChanged.
	/// </summary>
	public static readonly DependencyProperty MaxSegmentCountProperty =
		DependencyProperty.Register(
			nameof(MaxSegmentCount),
			typeof(int),
			typeof(SqlFilterBuilder),
			new PropertyMetadata(6, OnMaxSegmentCountChanged));

	/// <summary>
	/// Read only by the two-argument SetColumns overload, to decide whether loading the columns
	/// also raises FilterChanged.
	/// </summary>
	public static readonly DependencyProperty AutoApplyDefaultFiltersProperty =
		DependencyProperty.Register(
			nameof(AutoApplyDefaultFilters),
			typeof(bool),
			typeof(SqlFilterBuilder),
			new PropertyMetadata(false));

	/// <summary>
	/// One entry per visible row, in the same order as the row grids in RowsPanel. Every add or
	/// remove must update both.
	/// </summary>
	private readonly List<FilterRow> _rows = [];
	private readonly List<SqlFilterColumn> _columns = [];
	/// <summary>
	/// Matched to rows by position: rule N presets row N, and rows past the rule count start empty.
	/// </summary>
	private readonly List<SqlFilterDefaultRule> _defaultRules = [];
	/// <summary>
	/// Re-entrancy guard. When code sets SelectedItem, SelectionChanged can call
	/// ConfigureComparison, and ConfigureComparison, ConfigureValueEditors and OnComparisonSelected
	/// all return at once while this is set.
	/// </summary>
	private bool _isUpdating;

	public SqlFilterBuilder()
	{
		InitializeComponent();
		// _columns is still empty here, so the initial rows have no column selected and their
		// comparison buttons stay disabled until SetColumns is called.
		RebuildRowsFromDefaults();
	}

	public event EventHandler FilterChanged;

	public int MaxSegmentCount
	{
		get => (int)GetValue(MaxSegmentCountProperty);
		set => SetValue(MaxSegmentCountProperty, value);
	}

	public bool AutoApplyDefaultFilters
	{
		get => (bool)GetValue(AutoApplyDefaultFiltersProperty);
		set => SetValue(AutoApplyDefaultFiltersProperty, value);
	}

	/// <summary>
	/// Keeps at least one row allowed: a MaxSegmentCount of 0 or less acts as 1.
	/// </summary>
	private int EffectiveMaxSegmentCount => Math.Max(1, MaxSegmentCount);

	public void SetColumns(IEnumerable<SqlFilterColumn> columns)
		=> SetColumns(columns, defaultRules: null);

	public void SetColumns(IEnumerable<SqlFilterColumn> columns, IEnumerable<SqlFilterDefaultRule> defaultRules)
		=> SetColumns(columns, defaultRules, AutoApplyDefaultFilters);

	/// <summary>
	/// Replaces the column list and default rules, then rebuilds every row, so anything the user
	/// entered is lost. A null defaultRules simply clears the rules.
	/// </summary>
	public void SetColumns(IEnumerable<SqlFilterColumn> columns, IEnumerable<SqlFilterDefaultRule> defaultRules, bool applyDefaultFilters)
	{
		ArgumentNullException.ThrowIfNull(columns);

		_columns.Clear();
		_columns.AddRange(columns);

		_defaultRules.Clear();
		if (defaultRules is not null)
		{
			_defaultRules.AddRange(defaultRules);
		}

		RebuildRowsFromDefaults();

		if (applyDefaultFilters)
		{
			// Raises FilterChanged later through the dispatcher rather than inside this call.
			RequestApplyFilter();
		}
	}

	public SqlFilterResult BuildSql()
	{
		List<string> clauses = [];
		// Shared by every row so that AddParameter's count-based names stay unique across the
		// whole result. For example, a Between row takes p0 and p1, and the next row takes p2.
		Dictionary<string, object> parameters = new(StringComparer.OrdinalIgnoreCase);

		foreach (FilterRow row in _rows)
		{
			// Rows without a column or comparison are skipped silently rather than producing a
			// clause.
			if (row.ColumnCombo.SelectedItem is not SqlFilterColumn column
				|| row.SelectedComparison?.Comparison is not { } comparison)
			{
				continue;
			}

			string clause = BuildClause(row, column, comparison, parameters);

			// BuildClause returns null for unreadable or empty values, and such rows add nothing.
			if (!string.IsNullOrWhiteSpace(clause))
			{
				// The parentheses are required because several clauses contain OR. For example, "x
				// IS NULL OR x <> @p0" must not merge with the AND that joins it to the next row.
				clauses.Add($"({clause})");
			}
		}

		// With no usable rows the SQL text is an empty string, and the parameter table is empty
		// too.
		return new SqlFilterResult(string.Join(" AND ", clauses), parameters);
	}

	private static void OnMaxSegmentCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
	{
		if (sender is SqlFilterBuilder builder)
		{
			builder.ApplyMaxSegmentCount();
		}
	}

	private void ApplyMaxSegmentCount()
	{
		int maxRows = EffectiveMaxSegmentCount;

		// Removes rows from the end, taking each grid out of the panel as well as the list.
		while (_rows.Count > maxRows)
		{
			int index = _rows.Count - 1;
			RowsPanel.Children.Remove(_rows[index].Root);
			_rows.RemoveAt(index);
		}

		// Keeps at least one row on screen. AddRow also refreshes the add button, which is why
		// this returns early.
		if (_rows.Count == 0)
		{
			AddRow(_columns.FirstOrDefault(), null);
			return;
		}

		UpdateAddRuleButtonState();
	}

	private void RebuildRowsFromDefaults()
	{
		// The guard is on for the first pass, so setting each column's SelectedItem does not
		// rebuild the menus or editors one by one.
		_isUpdating = true;

		try
		{
			// ClearRows only detaches the grids from the panel, so the list is cleared separately.
			ClearRows();
			_rows.Clear();

			// Example: with MaxSegmentCount 6, four rules give 4 rows and no rules give 3 rows.
			// With MaxSegmentCount 2, only 2 rows are built and later rules are ignored.
			int rowCount = Math.Min(EffectiveMaxSegmentCount, Math.Max(DefaultRowCount, _defaultRules.Count));

			for (int index = 0; index < rowCount; index++)
			{
				FilterRow row = CreateRow();
				_rows.Add(row);

				SqlFilterDefaultRule defaultRule = index < _defaultRules.Count
					? _defaultRules[index]
					: null;

				ApplyDefaultRule(row, defaultRule);
			}
		}
		finally
		{
			_isUpdating = false;
		}

		// The second pass runs after the guard is cleared. ConfigureComparison builds each row's
		// menu and editors, and only then can the default values be written into those editors.
		for (int index = 0; index < _rows.Count; index++)
		{
			FilterRow row = _rows[index];
			ConfigureComparison(row);

			SqlFilterDefaultRule defaultRule = index < _defaultRules.Count
				? _defaultRules[index]
				: null;

			ApplyDefaultValues(row, defaultRule);
		}

		UpdateAddRuleButtonState();
	}

	private FilterRow CreateRow()
	{
		// Each row is a five-column grid: remove button, column picker, comparison button, value
		// editor, and a second editor used only for Between.
		Grid grid = new()
		{
			ColumnSpacing = 0,
			Margin = new Thickness(0),
			Padding = new Thickness(0),
			BorderBrush = (Brush)Application.Current.Resources["ControlElevationBorderBrush"],
			BorderThickness = new Thickness(1),
			Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
			CornerRadius = new CornerRadius(4)
		};

		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(RemoveButtonWidth)
		});

		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(ColumnComboWidth)
		});

		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(ComparisonButtonWidth)
		});

		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(ValueEditorWidth)
		});

		grid.ColumnDefinitions.Add(new ColumnDefinition
		{
			Width = new GridLength(ValueEditorWidth)
		});

		Button removeButton = new()
		{
			Content = new FontIcon
			{
				Glyph = "\uE894",
				FontSize = 10,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center
			},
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

		ComboBox columnCombo = new()
		{
			PlaceholderText = "Column",
			DisplayMemberPath = nameof(SqlFilterColumn.Label),
			ItemsSource = _columns,
			Height = FilterControlHeight,
			MinHeight = FilterControlHeight,
			MaxHeight = FilterControlHeight,
			FontSize = FilterControlFontSize,
			HorizontalAlignment = HorizontalAlignment.Stretch,
			VerticalAlignment = VerticalAlignment.Top,
			BorderThickness = new Thickness(0),
			CornerRadius = new CornerRadius(0)
		};

		// Disabled until SetSelectedComparison assigns a comparison.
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
			IsEnabled = false,
			CornerRadius = new CornerRadius(0)
		};

		ContentControl valueHost = new()
		{
			HorizontalAlignment = HorizontalAlignment.Left,
			HorizontalContentAlignment = HorizontalAlignment.Stretch,
			Width = ValueEditorWidth
		};

		// Starts collapsed and only appears for Between.
		ContentControl valueHostTo = new()
		{
			HorizontalAlignment = HorizontalAlignment.Left,
			HorizontalContentAlignment = HorizontalAlignment.Stretch,
			Width = ValueEditorWidth,
			Visibility = Visibility.Collapsed
		};

		Grid.SetColumn(removeButton, 0);
		Grid.SetColumn(columnCombo, 1);
		Grid.SetColumn(comparisonButton, 2);
		Grid.SetColumn(valueHost, 3);
		Grid.SetColumn(valueHostTo, 4);

		grid.Children.Add(removeButton);
		grid.Children.Add(columnCombo);
		grid.Children.Add(comparisonButton);
		grid.Children.Add(valueHost);
		grid.Children.Add(valueHostTo);

		// Attached to the panel before the FilterRow exists, so it always sits above the action
		// buttons.
		AddRowToPanel(grid);

		FilterRow row = new()
		{
			Root = grid,
			RemoveButton = removeButton,
			ColumnCombo = columnCombo,
			ComparisonButton = comparisonButton,
			ValueHost = valueHost,
			ValueHostTo = valueHostTo
		};

		// These lambdas capture this row object, so the handlers always act on their own row even
		// after other rows are removed.
		columnCombo.SelectionChanged += (_, _) => ConfigureComparison(row);
		removeButton.Click += (_, _) => RemoveRow(row);

		return row;
	}

	private void ClearRows()
	{
		foreach (FilterRow row in _rows)
		{
			RowsPanel.Children.Remove(row.Root);
		}
	}

	private void AddRowToPanel(Grid grid)
	{
		// New rows go just before ActionButtonsPanel so the buttons stay below every row. If the
		// panel is not found among the children, the row is added at the end.
		int actionIndex = RowsPanel.Children.IndexOf(ActionButtonsPanel);

		if (actionIndex < 0)
		{
			RowsPanel.Children.Add(grid);
			return;
		}

		RowsPanel.Children.Insert(actionIndex, grid);
	}

	private void ApplyDefaultRule(FilterRow row, SqlFilterDefaultRule defaultRule)
	{
		// Sets the same shared list again, so every row combo shows the current columns after
		// SetColumns.
		row.ColumnCombo.ItemsSource = _columns;

		if (defaultRule is null)
		{
			row.ColumnCombo.SelectedIndex = -1;
			row.SelectedComparison = null;
			return;
		}

		// Rules find their column by SqlName, ignoring case. If no column matches, the row is left
		// with no column and no comparison.
		SqlFilterColumn column = _columns.FirstOrDefault(c =>
			c.SqlName.Equals(defaultRule.SqlName, StringComparison.OrdinalIgnoreCase));

		row.ColumnCombo.SelectedItem = column;
		// The empty label and icon do not matter: only Comparison is read later, when
		// ConfigureComparison picks the real option with that comparison from the column's list.
		// If that comparison is not offered, the first option is used.
		row.SelectedComparison = column is null
			? null
			: new ComparisonOption(defaultRule.Comparison, string.Empty, string.Empty);
	}

	private static void ApplyDefaultValues(FilterRow row, SqlFilterDefaultRule defaultRule)
	{
		if (defaultRule is null)
		{
			return;
		}

		// Does nothing when the rule's column was not found, because such a row has no editors to
		// fill.
		if (row.ColumnCombo.SelectedItem is not SqlFilterColumn _
			|| row.SelectedComparison?.Comparison is not { } comparison)
		{
			return;
		}

		ApplyDefaultValue(row.ValueHost.Content, comparison, defaultRule.Value);

		if (comparison == SqlFilterComparison.Between)
		{
			// The To editor is always created with Equals, so its default value is matched with
			// Equals too.
			ApplyDefaultValue(row.ValueHostTo.Content, SqlFilterComparison.Equals, defaultRule.ValueTo);
		}
	}

	private void RemoveRow(FilterRow row)
	{
		RowsPanel.Children.Remove(row.Root);
		_rows.Remove(row);

		// Removing the last row adds a fresh one with the first column, so the builder never shows
		// zero rows.
		if (_rows.Count == 0)
		{
			AddRow(_columns.FirstOrDefault(), null);
			return;
		}

		UpdateAddRuleButtonState();
	}

	private void AddRow(SqlFilterColumn selectedColumn, SqlFilterComparison? selectedComparison)
	{
		// Already at the cap: no row is added, and the add button is just refreshed to its
		// disabled state.
		if (_rows.Count >= EffectiveMaxSegmentCount)
		{
			UpdateAddRuleButtonState();
			return;
		}

		FilterRow row = CreateRow();
		_rows.Add(row);

		// The guard stops the SelectionChanged handler from configuring the row early.
		// ConfigureComparison is called once below with the preferred comparison.
		_isUpdating = true;
		// When there are no columns this stays null, and ConfigureComparison then resets the row.
		row.ColumnCombo.SelectedItem = selectedColumn ?? _columns.FirstOrDefault();
		_isUpdating = false;

		ConfigureComparison(row, selectedComparison);
		UpdateAddRuleButtonState();
	}

	private void UpdateAddRuleButtonState()
	{
		AddRuleButton.IsEnabled = _rows.Count < EffectiveMaxSegmentCount;
	}

	private void ConfigureComparison(FilterRow row, SqlFilterComparison? preferredComparison = null)
	{
		if (_isUpdating)
		{
			return;
		}

		// Clearing the column selection takes the row back to its empty, disabled state.
		if (row.ColumnCombo.SelectedItem is not SqlFilterColumn column)
		{
			ResetRow(row);
			return;
		}

		// The guard is held while the menu is rebuilt. It is released before
		// ConfigureValueEditors, which would otherwise return without doing anything.
		_isUpdating = true;

		try
		{
			IReadOnlyList<ComparisonOption> options = GetComparisonOptions(column.ValueType);
			// An explicit preference wins over the row's current comparison. This is how a default
			// rule's comparison or an earlier choice survives a column change when the new column
			// offers it.
			var selectedComparison = preferredComparison ?? row.SelectedComparison?.Comparison;
			// Falls back to the first option for the type, which is Contains for text and Equals
			// for other types.
			ComparisonOption selected = options.FirstOrDefault(x => x.Comparison == selectedComparison) ?? options.FirstOrDefault();
			ConfigureComparisonMenu(row, options, selected);
		}
		finally
		{
			_isUpdating = false;
		}

		ConfigureValueEditors(row);
	}

	private void ConfigureValueEditors(FilterRow row)
	{
		if (_isUpdating)
		{
			return;
		}

		if (row.ColumnCombo.SelectedItem is not SqlFilterColumn column
			|| row.SelectedComparison?.Comparison is not { } comparison)
		{
			row.ValueHost.Content = null;
			row.ValueHostTo.Content = null;
			row.ValueHostTo.Visibility = Visibility.Collapsed;
			return;
		}

		bool isBetween = comparison == SqlFilterComparison.Between;
		ConfigureValueHostsLayout(row, isBetween);

		// A new editor is created on every call, so values already typed are discarded whenever
		// the column or comparison changes.
		FrameworkElement editor = CreateValueEditor(column.ValueType, comparison, isBetween ? "From" : "Value");
		// ConfigureValueHostsLayout has just set the host width to 110 for Between or 224
		// otherwise, and the editor takes that same width.
		ApplyEditorLayout(editor, row.ValueHost.Width);
		row.ValueHost.Content = editor;

		row.ValueHostTo.Content = isBetween
			? CreateValueEditor(column.ValueType, SqlFilterComparison.Equals, placeholderText: "To")
			: null;
		// When there is no To editor, ApplyEditorLayout receives null and does nothing.
		ApplyEditorLayout(row.ValueHostTo.Content as FrameworkElement, row.ValueHostTo.Width);
		row.ValueHostTo.Visibility = isBetween ? Visibility.Visible : Visibility.Collapsed;
	}

	private void ResetRow(FilterRow row)
	{
		row.SelectedComparison = null;

		row.ComparisonButton.Flyout = null;
		row.ComparisonButton.Content = null;
		row.ComparisonButton.IsEnabled = false;
		ToolTipService.SetToolTip(row.ComparisonButton, null);

		row.ValueHost.Content = null;
		row.ValueHostTo.Content = null;
		row.ValueHostTo.Visibility = Visibility.Collapsed;
		// Puts the hosts back into the single wide-editor layout.
		ConfigureValueHostsLayout(row, false);
	}

	private static void ConfigureValueHostsLayout(FilterRow row, bool isBetween)
	{
		// Columns are set again each time because only the spans and widths change between the two
		// layouts.
		Grid.SetColumn(row.ValueHost, 3);
		Grid.SetColumn(row.ValueHostTo, 4);

		if (isBetween)
		{
			Grid.SetColumnSpan(row.ValueHost, 1);
			row.ValueHost.Width = ValueEditorWidth;
			row.ValueHost.MinWidth = ValueEditorWidth;
			row.ValueHost.MaxWidth = ValueEditorWidth;
			row.ValueHostTo.Width = ValueEditorWidth;
			row.ValueHostTo.MinWidth = ValueEditorWidth;
			row.ValueHostTo.MaxWidth = ValueEditorWidth;
		}
		else
		{
			// Without Between, the main host spans both value columns and the second host is
			// squeezed to width 0.
			Grid.SetColumnSpan(row.ValueHost, 2);
			row.ValueHost.Width = ValueEditorFullWidth;
			row.ValueHost.MinWidth = ValueEditorFullWidth;
			row.ValueHost.MaxWidth = ValueEditorFullWidth;
			row.ValueHostTo.Width = 0;
			row.ValueHostTo.MinWidth = 0;
			row.ValueHostTo.MaxWidth = 0;
		}
	}

	private static void ApplyEditorLayout(FrameworkElement editor, double width)
	{
		if (editor is null)
		{
			return;
		}

		editor.HorizontalAlignment = HorizontalAlignment.Left;
		editor.Width = width;
		editor.MinWidth = width;
		editor.MaxWidth = width;
		editor.Height = FilterControlHeight;
		editor.MinHeight = FilterControlHeight;
		editor.MaxHeight = FilterControlHeight;

		if (editor is Control control)
		{
			control.FontSize = FilterControlFontSize;
			control.CornerRadius = new CornerRadius(0);
			ConfigureValueEditorBorder(control);
		}
	}

	private static void ConfigureValueEditorBorder(Control control)
	{
		// Replaces the system focus rectangle with the bottom-border effect that the two focus
		// handlers toggle.
		control.UseSystemFocusVisuals = false;
		control.BorderThickness = ValueEditorBorderThickness;
		// These per-control resource overrides set the focused text border to the bottom-only
		// thickness and make the focused combo border transparent.
		control.Resources["TextControlBorderThemeThicknessFocused"] = FocusedValueEditorBorderThickness;
		control.Resources["ComboBoxBackgroundBorderBrushFocused"] = new SolidColorBrush(Colors.Transparent);
		// The handlers are static and attached to each new editor; an editor that is replaced
		// keeps its handlers along with it.
		control.GotFocus += ValueEditor_GotFocus;
		control.LostFocus += ValueEditor_LostFocus;
	}

	private static void ValueEditor_GotFocus(object sender, RoutedEventArgs e)
	{
		if (sender is Control control)
		{
			control.BorderThickness = FocusedValueEditorBorderThickness;
		}
	}

	private static void ValueEditor_LostFocus(object sender, RoutedEventArgs e)
	{
		if (sender is Control control)
		{
			control.BorderThickness = ValueEditorBorderThickness;
		}
	}

	private void ConfigureComparisonMenu(
		FilterRow row,
		IReadOnlyList<ComparisonOption> options,
		ComparisonOption selected)
	{
		MenuFlyout flyout = new()
		{
			Placement = FlyoutPlacementMode.Bottom
		};

		// The item style is optional. If RootGrid has no such resource, the menu items keep their
		// default look.
		Style menuItemStyle = RootGrid.Resources.TryGetValue("ComparisonMenuFlyoutItemStyle", out object styleResource)
			? styleResource as Style
			: null;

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

			if (menuItemStyle is not null)
			{
				item.Style = menuItemStyle;
			}

			// Each item's handler is bound to its own option and row.
			item.Click += (_, _) => OnComparisonSelected(row, selectedOption);
			flyout.Items.Add(item);
		}

		row.ComparisonButton.Flyout = flyout;
		// This also enables the button and shows the option's icon, because the options built here
		// always have a comparison.
		SetSelectedComparison(row, selected ?? options.FirstOrDefault());
	}

	private void SetSelectedComparison(FilterRow row, ComparisonOption option)
	{
		row.SelectedComparison = option;

		// A null option turns the button back into an empty, disabled control with no tooltip.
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

	private void OnComparisonSelected(FilterRow row, ComparisonOption selectedOption)
	{
		// Picking the comparison already in use does nothing, so the values the user has entered
		// are not wiped by rebuilding the editors.
		if (_isUpdating || row.SelectedComparison?.Comparison == selectedOption.Comparison)
		{
			return;
		}

		SetSelectedComparison(row, selectedOption);
		ConfigureValueEditors(row);
	}

	private static SvgImageSource CreateComparisonSvgSource(string iconPath)
		=> new(new Uri(FilterIconsBaseUri + iconPath));

	private FrameworkElement CreateValueEditor(Type valueType, SqlFilterComparison comparison, string placeholderText)
	{
		// The Is empty comparison, for any column type, uses a Yes/No combo holding bool values.
		// It starts on Yes, so a new row of this kind filters for empty values straight away.
		if (comparison == SqlFilterComparison.IsEmpty)
		{
			List<BoolOption> options =
			[
				new(true, "Yes"),
				new(false, "No")
			];

			ComboBox editor = new()
			{
				DisplayMemberPath = nameof(BoolOption.Label),
				ItemsSource = options,
				SelectedIndex = 0
			};
			editor.KeyDown += ValueEditor_KeyDown;

			return editor;
		}

		Type effectiveType = Nullable.GetUnderlyingType(valueType) ?? valueType;

		if (effectiveType == typeof(bool))
		{
			// Bool columns use four-state options holding BoolFilterValue. No item is selected at
			// first, so BuildBoolClause produces no clause until the user picks one.
			List<BoolOption> options =
			[
				new(BoolFilterValue.True, "True"),
				new(BoolFilterValue.False, "False"),
				new(BoolFilterValue.Empty, "Empty"),
				new(BoolFilterValue.NotEmpty, "Not empty")
			];

			ComboBox editor = new()
			{
				DisplayMemberPath = nameof(BoolOption.Label),
				ItemsSource = options
			};
			editor.KeyDown += ValueEditor_KeyDown;

			return editor;
		}

		if (effectiveType == typeof(DateTime) || effectiveType == typeof(DateOnly))
		{
			CalendarDatePicker datePicker = new()
			{
				PlaceholderText = placeholderText
			};
			datePicker.KeyDown += ValueEditor_KeyDown;
			return datePicker;
		}

		// Every other type, numbers included, is typed as text and parsed later by ReadValue.
		TextBox textBox = new()
		{
			PlaceholderText = placeholderText,
			AcceptsReturn = false
		};
		textBox.KeyDown += ValueEditor_KeyDown;

		return textBox;
	}

	private string BuildClause(
		FilterRow row,
		SqlFilterColumn column,
		SqlFilterComparison comparison,
		Dictionary<string, object> parameters)
	{
		string sqlName = column.SqlName;

		// Column names are put into the SQL text directly, not passed as parameters. A name that
		// fails the identifier check drops the whole row.
		if (!IsSafeSqlName(sqlName))
		{
			return null;
		}

		if (comparison == SqlFilterComparison.IsEmpty)
		{
			// If nothing can be read from the combo, the row treats the answer as Yes.
			bool isEmpty = ReadBoolOption(row.ValueHost.Content) ?? true;

			if (IsTextType(column.ValueType))
			{
				// For text, an empty string counts as empty as well as NULL.
				return isEmpty
					? $"{sqlName} IS NULL OR {sqlName} = ''"
					: $"{sqlName} IS NOT NULL AND {sqlName} <> ''";
			}

			return isEmpty
				? $"{sqlName} IS NULL"
				: $"{sqlName} IS NOT NULL";
		}

		// Equals is the only comparison offered for bool columns, so every bool row that is not Is
		// empty goes through the four-state combo.
		if (IsBoolType(column.ValueType) && comparison == SqlFilterComparison.Equals)
		{
			return BuildBoolClause(row, sqlName, parameters);
		}

		// A blank box, an unparseable number or a missing date makes the row produce no clause.
		object value = ReadValue(row.ValueHost.Content, column.ValueType);

		if (value is null)
		{
			return null;
		}

		// DateTime columns are compared by whole days. DateOnly values are not DateTime, so they
		// use the plain comparisons below.
		if (IsDateTimeType(column.ValueType) && value is DateTime from)
		{
			return BuildDateTimeClause(row, sqlName, comparison, from, parameters);
		}

		if (comparison == SqlFilterComparison.Between)
		{
			object end = ReadValue(row.ValueHostTo.Content, column.ValueType);

			if (end is null)
			{
				return null;
			}

			string fromName = AddParameter(parameters, value);
			string toName = AddParameter(parameters, end);

			return $"{sqlName} BETWEEN @{fromName} AND @{toName}";
		}

		// The parameter is added before the switch, so it takes the next p-number even for the
		// text forms.
		string parameterName = AddParameter(parameters, BuildParameterValue(value, comparison, column.ValueType));

		if (IsTextType(column.ValueType))
		{
			return comparison switch
			{
				SqlFilterComparison.Contains => $"{sqlName} ILIKE @{parameterName} ESCAPE '\\'",
				SqlFilterComparison.StartsWith => $"{sqlName} ILIKE @{parameterName} ESCAPE '\\'",
				SqlFilterComparison.EndsWith => $"{sqlName} ILIKE @{parameterName} ESCAPE '\\'",
				SqlFilterComparison.Equals => $"{sqlName} ILIKE @{parameterName} ESCAPE '\\'",
				SqlFilterComparison.NotEquals => $"{sqlName} IS NULL OR {sqlName} NOT ILIKE @{parameterName} ESCAPE '\\'",
				_ => null
			};
		}

		return comparison switch
		{
			SqlFilterComparison.Equals => $"{sqlName} = @{parameterName}",
			SqlFilterComparison.NotEquals => $"{sqlName} IS NULL OR {sqlName} <> @{parameterName}",
			SqlFilterComparison.GreaterThan => $"{sqlName} > @{parameterName}",
			SqlFilterComparison.GreaterOrEqual => $"{sqlName} >= @{parameterName}",
			SqlFilterComparison.LessThan => $"{sqlName} < @{parameterName}",
			SqlFilterComparison.LessOrEqual => $"{sqlName} <= @{parameterName}",
			_ => null
		};
	}

	private static string BuildDateTimeClause(
		FilterRow row,
		string sqlName,
		SqlFilterComparison comparison,
		DateTime value,
		Dictionary<string, object> parameters)
	{
		// The time of day in the picked value is dropped. Example for a picked day D: Equals
		// becomes >= start of D and < start of D+1, GreaterThan becomes >= start of D+1, and
		// LessOrEqual becomes < start of D+1.
		DateTime dayStart = value.Date;
		DateTime nextDayStart = GetNextDateStart(dayStart);

		if (comparison == SqlFilterComparison.Between)
		{
			// The end day is inclusive: Between D1 and D2 becomes >= start of D1 and < start of
			// the day after D2.
			object toObject = ReadValue(row.ValueHostTo.Content, typeof(DateTime));

			if (toObject is not DateTime to)
			{
				return null;
			}

			string fromName = AddParameter(parameters, dayStart);
			string toName = AddParameter(parameters, GetNextDateStart(to.Date));

			return $"{sqlName} >= @{fromName} AND {sqlName} < @{toName}";
		}

		return comparison switch
		{
			SqlFilterComparison.Equals => BuildDateRangeClause(sqlName, parameters, dayStart, nextDayStart),
			SqlFilterComparison.NotEquals => BuildDateOutsideRangeClause(sqlName, parameters, dayStart, nextDayStart),
			SqlFilterComparison.GreaterThan => $"{sqlName} >= @{AddParameter(parameters, nextDayStart)}",
			SqlFilterComparison.GreaterOrEqual => $"{sqlName} >= @{AddParameter(parameters, dayStart)}",
			SqlFilterComparison.LessThan => $"{sqlName} < @{AddParameter(parameters, dayStart)}",
			SqlFilterComparison.LessOrEqual => $"{sqlName} < @{AddParameter(parameters, nextDayStart)}",
			_ => null
		};
	}

	private static string BuildDateRangeClause(
		string sqlName,
		Dictionary<string, object> parameters,
		DateTime from,
		DateTime to)
	{
		string fromName = AddParameter(parameters, from);
		string toName = AddParameter(parameters, to);

		return $"{sqlName} >= @{fromName} AND {sqlName} < @{toName}";
	}

	private static string BuildDateOutsideRangeClause(
		string sqlName,
		Dictionary<string, object> parameters,
		DateTime from,
		DateTime to)
	{
		string fromName = AddParameter(parameters, from);
		string toName = AddParameter(parameters, to);

		// NULL rows count as not equal to the day, just as in the non-date NotEquals form.
		return $"{sqlName} IS NULL OR {sqlName} < @{fromName} OR {sqlName} >= @{toName}";
	}

	private static DateTime GetNextDateStart(DateTime value)
	{
		DateTime day = value.Date;

		// Adding a day to the last representable date would overflow and throw, so that day maps
		// to DateTime.MaxValue.
		return day == DateTime.MaxValue.Date
			? DateTime.MaxValue
			: day.AddDays(1);
	}

	private static string BuildBoolClause(
		FilterRow row,
		string sqlName,
		Dictionary<string, object> parameters)
	{
		// Null here means no option is selected yet, and then the row adds no clause.
		BoolFilterValue? selectedValue = ReadBoolFilterValue(row.ValueHost.Content);

		if (selectedValue is null)
		{
			return null;
		}

		return selectedValue.Value switch
		{
			BoolFilterValue.True => BuildBoolEqualsClause(sqlName, parameters, true),
			BoolFilterValue.False => BuildBoolEqualsClause(sqlName, parameters, false),
			BoolFilterValue.Empty => $"{sqlName} IS NULL",
			BoolFilterValue.NotEmpty => $"{sqlName} IS NOT NULL",
			_ => null
		};
	}

	private static string BuildBoolEqualsClause(
		string sqlName,
		Dictionary<string, object> parameters,
		bool value)
	{
		string parameterName = AddParameter(parameters, value);

		return $"{sqlName} = @{parameterName}";
	}

	private static object BuildParameterValue(object value, SqlFilterComparison comparison, Type valueType)
	{
		// Non-text values are passed through as they are, as int, decimal, DateOnly and so on.
		if (!IsTextType(valueType))
		{
			return value;
		}

		// The backslash is escaped first, so the backslashes added for % and _ are not doubled.
		// Example: "5%_a" becomes "5\%\_a", and Contains wraps it as "%5\%\_a%".
		string text = EscapeLikeValue(Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty);

		return comparison switch
		{
			SqlFilterComparison.Contains => $"%{text}%",
			SqlFilterComparison.StartsWith => $"{text}%",
			SqlFilterComparison.EndsWith => $"%{text}",
			_ => text
		};
	}

	private static object ReadValue(object editor, Type valueType)
	{
		Type effectiveType = Nullable.GetUnderlyingType(valueType) ?? valueType;

		// Combo editors give back the raw option value, either a bool or a BoolFilterValue.
		if (editor is ComboBox comboBox)
		{
			return comboBox.SelectedItem is BoolOption option
				? option.Value
				: null;
		}

		if (editor is CalendarDatePicker datePicker)
		{
			if (datePicker.Date is not DateTimeOffset dateTimeOffset)
			{
				return null;
			}

			if (effectiveType == typeof(DateOnly))
			{
				// DateTimeOffset.DateTime keeps the picked clock time and drops the offset, so the
				// date is the one shown in the picker.
				return DateOnly.FromDateTime(dateTimeOffset.DateTime);
			}

			return dateTimeOffset.DateTime;
		}

		if (editor is not TextBox textBox)
		{
			return null;
		}

		// Surrounding spaces are trimmed, and whitespace-only input counts as no value.
		string text = textBox.Text?.Trim();

		if (string.IsNullOrWhiteSpace(text))
		{
			return null;
		}

		if (effectiveType == typeof(string))
		{
			return text;
		}

		// Numbers are parsed with the current culture, so decimal and group separators follow the
		// user's locale. Text that fails to parse, or a type with no branch here, falls through to
		// null.
		if (effectiveType == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int intValue))
		{
			return intValue;
		}

		if (effectiveType == typeof(long) && long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out long longValue))
		{
			return longValue;
		}

		if (effectiveType == typeof(decimal) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal decimalValue))
		{
			return decimalValue;
		}

		if (effectiveType == typeof(double) && double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out double doubleValue))
		{
			return doubleValue;
		}

		if (effectiveType == typeof(float) && float.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out float floatValue))
		{
			return floatValue;
		}

		if (effectiveType == typeof(DateTime) && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime dateTime))
		{
			return dateTime;
		}

		return null;
	}

	private static bool? ReadBoolOption(object editor)
	{
		// Matches only the Is empty editor, whose options hold bool values.
		if (editor is ComboBox comboBox && comboBox.SelectedItem is BoolOption { Value: bool value })
		{
			return value;
		}

		return null;
	}

	private static BoolFilterValue? ReadBoolFilterValue(object editor)
	{
		// Matches only the bool-column editor, whose options hold BoolFilterValue values.
		if (editor is ComboBox comboBox && comboBox.SelectedItem is BoolOption { Value: BoolFilterValue value })
		{
			return value;
		}

		return null;
	}

	private static string AddParameter(Dictionary<string, object> parameters, object value)
	{
		// The name comes from the current count, so it follows the insertion order: the first
		// parameter is p0, the second p1.
		string name = $"p{parameters.Count}";
		parameters.Add(name, value);

		return name;
	}

	/// <summary>
	/// Writes a default rule value into whichever editor the row ended up with. A null editor or a
	/// null value leaves the editor as it is.
	/// </summary>
	private static void ApplyDefaultValue(object editor, SqlFilterComparison comparison, object value)
	{
		if (editor is null || value is null)
		{
			return;
		}

		if (editor is ComboBox comboBox)
		{
			ApplyDefaultComboValue(comboBox, comparison, value);
			return;
		}

		if (editor is CalendarDatePicker datePicker)
		{
			datePicker.Date = ConvertToDateTimeOffset(value);
			return;
		}

		if (editor is TextBox textBox)
		{
			// The value is written as text in the current culture, and ReadValue parses it back
			// with the same culture.
			textBox.Text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
		}
	}

	private static void ApplyDefaultComboValue(ComboBox combo, SqlFilterComparison comparison, object value)
	{
		// Selects the first option that matches. If none matches, the combo keeps its initial
		// state: Yes for Is empty, nothing for bool columns.
		foreach (object item in combo.Items)
		{
			if (item is not BoolOption option)
			{
				continue;
			}

			if (!IsMatchingComboValue(option.Value, comparison, value))
			{
				continue;
			}

			combo.SelectedItem = option;
			return;
		}
	}

	private static bool IsMatchingComboValue(object optionValue, SqlFilterComparison comparison, object value)
	{
		// Is empty options hold bool, so the rule value must be a bool or text that bool.TryParse
		// accepts, such as "true".
		if (comparison == SqlFilterComparison.IsEmpty)
		{
			if (optionValue is bool boolOption
				&& TryConvertToBool(value, out bool boolValue))
			{
				return boolOption == boolValue;
			}

			return false;
		}

		if (optionValue is BoolFilterValue boolFilterValue)
		{
			return TryConvertToBoolFilterValue(value, out BoolFilterValue filterValue)
				&& boolFilterValue == filterValue;
		}

		return object.Equals(optionValue, value);
	}

	private static bool TryConvertToBool(object value, out bool result)
	{
		if (value is bool boolValue)
		{
			result = boolValue;
			return true;
		}

		// Only "True" or "False" text, in any case, is accepted here.
		return bool.TryParse(Convert.ToString(value, CultureInfo.CurrentCulture), out result);
	}

	private static bool TryConvertToBoolFilterValue(object value, out BoolFilterValue result)
	{
		if (value is BoolFilterValue filterValue)
		{
			result = filterValue;
			return true;
		}

		if (value is bool boolValue)
		{
			result = boolValue ? BoolFilterValue.True : BoolFilterValue.False;
			return true;
		}

		// Spaces are removed and case is ignored, so a rule value of "Not empty" matches NotEmpty.
		if (Enum.TryParse(
			Convert.ToString(value, CultureInfo.CurrentCulture)?.Replace(" ", string.Empty, StringComparison.Ordinal),
			ignoreCase: true,
			out result))
		{
			return true;
		}

		// The value assigned here does not matter, because callers check the false return first.
		result = BoolFilterValue.True;
		return false;
	}

	private static DateTimeOffset? ConvertToDateTimeOffset(object value)
	{
		if (value is DateTimeOffset dateTimeOffset)
		{
			return dateTimeOffset;
		}

		if (value is DateTime dateTime)
		{
			// For a DateTime of Local or Unspecified kind, this takes the local UTC offset.
			return new DateTimeOffset(dateTime);
		}

		if (value is DateOnly dateOnly)
		{
			// A DateOnly becomes midnight of that day.
			return new DateTimeOffset(dateOnly.ToDateTime(TimeOnly.MinValue));
		}

		return DateTimeOffset.TryParse(
			Convert.ToString(value, CultureInfo.CurrentCulture),
			CultureInfo.CurrentCulture,
			DateTimeStyles.None,
			out DateTimeOffset parsedValue)
			? parsedValue
			: null;
	}

	/// <summary>
	/// The first entry of each list is the default comparison. Its icon path is resolved under
	/// FilterIconsBaseUri.
	/// </summary>
	private static IReadOnlyList<ComparisonOption> GetComparisonOptions(Type valueType)
	{
		Type effectiveType = Nullable.GetUnderlyingType(valueType) ?? valueType;

		if (effectiveType == typeof(string))
		{
			return
			[
				new(SqlFilterComparison.Contains, "Contains", "contains.svg"),
				new(SqlFilterComparison.StartsWith, "Starts with", "starts_with.svg"),
				new(SqlFilterComparison.EndsWith, "Ends with", "ends_with.svg"),
				new(SqlFilterComparison.Equals, "Equals", "equals.svg"),
				new(SqlFilterComparison.NotEquals, "Does not equal", "not_equals.svg"),
				new(SqlFilterComparison.IsEmpty, "Is empty", "is_empty.svg")
			];
		}

		if (effectiveType == typeof(bool))
		{
			return
			[
				new(SqlFilterComparison.Equals, "Equals", "equals.svg")
			];
		}

		// The type is already unwrapped here, which matters because IsRangeType compares exact
		// types and would not match a Nullable type.
		if (IsRangeType(effectiveType))
		{
			return
			[
				new(SqlFilterComparison.Equals, "Equals", "equals.svg"),
				new(SqlFilterComparison.NotEquals, "Does not equal", "not_equals.svg"),
				new(SqlFilterComparison.GreaterThan, "Greater than", "greater_than.svg"),
				new(SqlFilterComparison.GreaterOrEqual, "Greater than or equal", "greater_or_equal.svg"),
				new(SqlFilterComparison.LessThan, "Less than", "less_than.svg"),
				new(SqlFilterComparison.LessOrEqual, "Less than or equal", "less_or_equal.svg"),
				new(SqlFilterComparison.Between, "Between", "between.svg"),
				new(SqlFilterComparison.IsEmpty, "Is empty", "is_empty.svg")
			];
		}

		// Any other type gets only equality and emptiness checks.
		return
		[
			new(SqlFilterComparison.Equals, "Equals", "equals.svg"),
			new(SqlFilterComparison.NotEquals, "Does not equal", "not_equals.svg"),
			new(SqlFilterComparison.IsEmpty, "Is empty", "is_empty.svg")
		];
	}

	private static bool IsTextType(Type valueType)
		=> (Nullable.GetUnderlyingType(valueType) ?? valueType) == typeof(string);

	private static bool IsBoolType(Type valueType)
		=> (Nullable.GetUnderlyingType(valueType) ?? valueType) == typeof(bool);

	private static bool IsDateTimeType(Type valueType)
		=> (Nullable.GetUnderlyingType(valueType) ?? valueType) == typeof(DateTime);

	private static bool IsRangeType(Type valueType)
		=> valueType == typeof(int)
			|| valueType == typeof(long)
			|| valueType == typeof(decimal)
			|| valueType == typeof(double)
			|| valueType == typeof(float)
			|| valueType == typeof(DateTime)
			|| valueType == typeof(DateOnly);

	private static bool IsSafeSqlName(string value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return false;
		}

		// Dotted names are split and each part checked. For example, "sales.order_id" passes,
		// while "order id" or "1col" fail because of the space and the leading digit.
		string[] segments = value.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

		foreach (string segment in segments)
		{
			// Each part must start with an ASCII letter or underscore, then use only ASCII
			// letters, digits or underscores.
			if (segment.Length == 0 || !IsIdentifierStart(segment[0]))
			{
				return false;
			}

			for (int index = 1; index < segment.Length; index++)
			{
				if (!IsIdentifierPart(segment[index]))
				{
					return false;
				}
			}
		}

		return true;
	}

	private static bool IsIdentifierStart(char value)
		=> value == '_' || char.IsAsciiLetter(value);

	private static bool IsIdentifierPart(char value)
		=> value == '_' || char.IsAsciiLetterOrDigit(value);

	private static string EscapeLikeValue(string value)
		=> value
			.Replace("\\", "\\\\", StringComparison.Ordinal)
			.Replace("%", "\\%", StringComparison.Ordinal)
			.Replace("_", "\\_", StringComparison.Ordinal);

	private void ClearButton_Click(object sender, RoutedEventArgs e)
	{
		// Brings back the default rows and values, then raises FilterChanged at once so listeners
		// can rebuild their query.
		RebuildRowsFromDefaults();
		ApplyFilter();
	}

	private void AddRuleButton_Click(object sender, RoutedEventArgs e)
	{
		// Passing null lets AddRow fall back to the column's first comparison.
		AddRow(_columns.FirstOrDefault(), null);
	}

	private void ApplyButton_Click(object sender, RoutedEventArgs e)
	{
		ApplyFilter();
	}

	private void ValueEditor_KeyDown(object sender, KeyRoutedEventArgs e)
	{
		if (e.Key != VirtualKey.Enter)
		{
			return;
		}

		// Marked handled so the Enter key does not also reach the editor or its parents.
		e.Handled = true;
		ApplyFilter();
	}

	private void RequestApplyFilter()
	{
		// Queued on the control's dispatcher, so the event is raised after the current call has
		// returned.
		DispatcherQueue.TryEnqueue(ApplyFilter);
	}

	/// <summary>
	/// Only raises the event. Listeners are expected to call BuildSql to get the current clause.
	/// </summary>
	private void ApplyFilter()
	{
		FilterChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Holds one row's controls and its chosen comparison. The controls are fixed when the row is
	/// created, and only SelectedComparison changes afterwards.
	/// </summary>
	private sealed class FilterRow
	{
		public required Grid Root { get; init; }

		public required Button RemoveButton { get; init; }
		public required ComboBox ColumnCombo { get; init; }
		public required DropDownButton ComparisonButton { get; init; }
		public required ContentControl ValueHost { get; init; }
		public required ContentControl ValueHostTo { get; init; }

		public ComparisonOption SelectedComparison { get; set; }
	}

	private sealed class ComparisonOption(SqlFilterComparison comparison, string label, string iconPath)
	{
		public SqlFilterComparison Comparison { get; } = comparison;

		public string Label { get; } = label;

		public string IconPath { get; } = iconPath;
	}

	/// <summary>
	/// Value is a bool in the Is empty editor and a BoolFilterValue in the bool-column editor. The
	/// read and match code tells the two apart by type.
	/// </summary>
	private sealed class BoolOption(object value, string label)
	{
		public object Value { get; } = value;

		public string Label { get; } = label;
	}

	private enum BoolFilterValue
	{
		True,
		False,
		Empty,
		NotEmpty
	}
}
