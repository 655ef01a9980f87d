/*
 * Shows a list of objects in a read-only WinUI.TableView that selects whole rows, with columns
 * built by reflection from the readable, non-indexed public instance properties of ItemsType.
 * Filtering happens here, not in the table: ApplyRows hands the table a copy of the source rows
 * that pass every FilterRule and the quick-search text, and it runs again whenever the type,
 * source, rules or search change. Column visibility, the filter flyout and CSV export all work
 * from the same Column list. The table's selection is raised as active-row and selection events.
 * BuildColumns ends with ApplyRows, so ItemsType and ItemsSource can be set in either order.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Velrero.Client.Dialogs;
using Windows.Storage.Pickers;
using WinRT.Interop;
using WinUI.TableView;

namespace Velrero.Client.Controls.DataGridView
{
    /// <summary>
    /// The rows of <see cref="ItemsSource"/> in a WinUI.TableView, one column per public property of <see cref="ItemsType"/>,
    /// filtered in memory by the column rules of <see cref="FilterFlyout"/> and by a quick-search text.
    /// </summary>
    public sealed partial class DataGridView : UserControl
    {
        /// <summary>
        /// The table neither generates columns nor filters them, because columns come from
        /// BuildColumns and filtering from Matches; it only shows the filtered list and selects
        /// whole rows.
        /// </summary>
        private readonly TableView _table = new()
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            CanFilterColumns = false,
            SelectionMode = ListViewSelectionMode.Extended,
            SelectionUnit = TableViewSelectionUnit.Row
        };

        private readonly ProgressRing _loadingRing = new()
        {
            Width = 48,
            Height = 48,
            IsActive = false,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        private readonly FilterFlyout _filterFlyout = new();
        /// <summary>
        /// One entry per property of ItemsType, hidden ones included, in the order GetProperties
        /// returned them; the table holds only the visible ones, and Column.Index is the position
        /// here.
        /// </summary>
        private readonly List<Column> _columns = [];
        /// <summary>
        /// Every rule must pass; the list is replaced, never edited in place, by the flyout,
        /// ClearFilters or a new ItemsType.
        /// </summary>
        private List<FilterRule> _rules = [];
        private string _quickFilter = string.Empty;
        private Type? _itemsType;
        private IList? _itemsSource;
        /// <summary>
        /// Last SelectedItem reported; it is compared by reference so the active-row events fire
        /// only when the row really changes.
        /// </summary>
        private object? _activeRow;

        /// <summary>
        /// The ring goes in the same Grid cell after the table, so it draws over it.
        /// </summary>
        public DataGridView()
        {
            var root = new Grid();
            root.Children.Add(_table);
            root.Children.Add(_loadingRing);
            Content = root;

            _table.SelectionChanged += Table_SelectionChanged;
        }

        public event EventHandler<DataGridStateChangedEventArgs>? OnChangeActiveCell;
        public event EventHandler<DataGridStateChangedEventArgs>? OnChangeActiveRow;
        public event EventHandler<DataGridStateChangedEventArgs>? OnChangeSelection;

        public Type? ItemsType
        {
            get => _itemsType;
            set
            {
                // Assigning the same type keeps the rules and columns; a new type drops the rules,
                // since they name columns of the old one.
                if (_itemsType == value)
                {
                    return;
                }

                _itemsType = value;
                _rules = [];
                BuildColumns();
            }
        }

        public IList? ItemsSource
        {
            get => _itemsSource;
            set
            {
                // This runs even for the same list, so reassigning it refreshes the rows after the
                // list has changed: the table holds a filtered copy, not this list.
                _itemsSource = value;
                ApplyRows();
            }
        }

        public double HeaderHeight
        {
            // HeaderRowHeight is NaN while the height is automatic, so the minimum height is
            // reported instead.
            get => double.IsNaN(_table.HeaderRowHeight) ? _table.HeaderRowMinHeight : _table.HeaderRowHeight;
            set
            {
                // Setting both the minimum and the height pins the header to this value;
                // RowsHeight does the same for rows.
                _table.HeaderRowMinHeight = value;
                _table.HeaderRowHeight = value;
            }
        }

        public double RowsHeight
        {
            get => _table.RowHeight;
            set
            {
                _table.RowMinHeight = value;
                _table.RowHeight = value;
            }
        }

        public bool LoadingRing
        {
            get => _loadingRing.IsActive;
            set => _loadingRing.IsActive = value;
        }

        public List<object> GetSelectedItems() => _table.SelectedItems.Cast<object>().ToList();

        /// <summary>
        /// Selected rows that aren't T are dropped.
        /// </summary>
        public List<T> GetSelectedItems<T>() => _table.SelectedItems.OfType<T>().ToList();

        public IReadOnlyList<Column> GetFilterColumns() => _columns;

        public IReadOnlyList<FilterRule> GetActiveFilterRules() => _rules;

        public void ApplyColumnFiltersFromFlyout(IReadOnlyList<FilterRule> rules)
        {
            // Copied, so a later change to the caller's list leaves the filter unchanged.
            _rules = [.. rules];
            ApplyRows();
        }

        public void SetFilter(string text)
        {
            // Null and blank text both turn quick search off.
            _quickFilter = text?.Trim() ?? string.Empty;
            ApplyRows();
        }

        public void ClearFilters()
        {
            _rules = [];
            _quickFilter = string.Empty;
            ApplyRows();
        }

        public void ShowFilters()
        {
            // The flyout is anchored at the first visible column; with every column hidden it does
            // not open.
            var anchor = _columns.FirstOrDefault(c => !c.IsHiden);
            if (anchor is not null)
            {
                _filterFlyout.Show(anchor, preferRightEdge: true);
            }
        }

        public void ShowColumnsFlyout(AppBarButton button)
        {
            // Built anew on each call from the current IsHiden flags. A click changes only which
            // columns are shown, not the rows, so quick search still looks at hidden columns.
            var panel = new StackPanel { Spacing = 2 };
            foreach (var column in _columns)
            {
                var check = new CheckBox { Content = column.Title, IsChecked = !column.IsHiden };
                check.Click += (_, _) =>
                {
                    column.IsHiden = check.IsChecked != true;
                    ShowVisibleColumns();
                };
                panel.Children.Add(check);
            }

            new Flyout { Content = new ScrollViewer { Content = panel, MaxHeight = 480 } }.ShowAt(button);
        }

        public void ShowExportMenu(AppBarButton button)
        {
            // All rows means the rows now in the table after filtering, not the whole ItemsSource.
            var all = new MenuFlyoutItem { Text = "Export all rows (CSV)" };
            all.Click += async (_, _) => await ExportAsync(VisibleRows());

            // Enabled only if rows are selected when the menu opens.
            var selected = new MenuFlyoutItem { Text = "Export selected rows (CSV)", IsEnabled = _table.SelectedItems.Count > 0 };
            selected.Click += async (_, _) => await ExportAsync(GetSelectedItems());

            var menu = new MenuFlyout();
            menu.Items.Add(all);
            menu.Items.Add(selected);
            menu.ShowAt(button);
        }

        /// <summary>
        /// True for the numeric and date/time types, nullable or not, that MatchesRule compares by
        /// order; bool, string, enum and Guid give false and are compared as text or by equality.
        /// </summary>
        public static bool IsRangeComparableType(Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            return underlying == typeof(byte) || underlying == typeof(sbyte) || underlying == typeof(short) || underlying == typeof(ushort)
                || underlying == typeof(int) || underlying == typeof(uint) || underlying == typeof(long) || underlying == typeof(ulong)
                || underlying == typeof(float) || underlying == typeof(double) || underlying == typeof(decimal)
                || underlying == typeof(DateTime) || underlying == typeof(DateTimeOffset) || underlying == typeof(DateOnly)
                || underlying == typeof(TimeOnly) || underlying == typeof(TimeSpan);
        }

        private void BuildColumns()
        {
            _columns.Clear();

            // Indexers are skipped because they can't be read without arguments; without an
            // ItemsType there are no columns.
            var properties = _itemsType?.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0) ?? [];
            foreach (var property in properties)
            {
                _columns.Add(new Column(this, property, _columns.Count));
            }

            // ApplyRows comes last because Matches reads _columns for the quick search.
            ShowVisibleColumns();
            ApplyRows();
        }

        private void ShowVisibleColumns()
        {
            // Rebuilt from _columns each time, so a column shown again returns to its place among
            // the others.
            _table.Columns.Clear();
            foreach (var column in _columns.Where(c => !c.IsHiden))
            {
                _table.Columns.Add(column.TableColumn);
            }
        }

        private void ApplyRows()
        {
            // Makes a new list each time; a null source leaves the table empty. Example: with the
            // rule Age >= 18 and quick text "an", a row passes only if its Age is at least 18 and
            // the text of some column contains "an", ignoring case.
            _table.ItemsSource = _itemsSource?.Cast<object>().Where(Matches).ToList();
        }

        /// <summary>
        /// ApplyRows sets either a List&lt;object&gt; or null, and null gives an empty list.
        /// </summary>
        private List<object> VisibleRows() => _table.ItemsSource as List<object> ?? [];

        private void Table_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OnChangeActiveCell fires together with OnChangeActiveRow, since selection is by
            // whole row; OnChangeSelection fires on every change, including changes that keep the
            // same active row.
            var args = new DataGridStateChangedEventArgs(_table.SelectedItem, _table.SelectedItems.Count);

            if (!ReferenceEquals(_activeRow, _table.SelectedItem))
            {
                _activeRow = _table.SelectedItem;
                OnChangeActiveRow?.Invoke(this, args);
                OnChangeActiveCell?.Invoke(this, args);
            }

            OnChangeSelection?.Invoke(this, args);
        }

        private async Task ExportAsync(IReadOnlyList<object> rows)
        {
            // The save picker needs a window handle, taken from the app window of the XamlRoot;
            // without a XamlRoot nothing is exported.
            if (XamlRoot is null)
            {
                return;
            }

            var picker = new FileSavePicker { SuggestedFileName = _itemsType?.Name ?? "export" };
            picker.FileTypeChoices.Add("CSV", [".csv"]);
            InitializeWithWindow.Initialize(picker, Win32Interop.GetWindowFromWindowId(XamlRoot.ContentIslandEnvironment.AppWindowId));

            var file = await picker.PickSaveFileAsync();
            if (file is null)
            {
                return;
            }

            // Only visible columns are written, in list order: the titles form the header row, ';'
            // separates fields, and values use the current culture, as on screen.
            var columns = _columns.Where(c => !c.IsHiden).ToList();
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(';', columns.Select(c => CsvField(c.Title))));
            foreach (var row in rows)
            {
                csv.AppendLine(string.Join(';', columns.Select(c => CsvField(FormatValue(c.PropertyInfo.GetValue(row))))));
            }

            try
            {
                // Only write failures show a dialog; a cancelled picker has already returned.
                await File.WriteAllTextAsync(file.Path, csv.ToString(), Encoding.UTF8);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                await MessageDialog.ShowMessageAsync(this, "Export failed", ex.Message);
            }
        }

        /// <summary>
        /// A field is quoted only if it holds ';', a quote or a line break, and its inner quotes
        /// are doubled, so a"b becomes "a""b".
        /// </summary>
        private static string CsvField(string value)
            => value.IndexOfAny([';', '"', '\r', '\n']) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// A row must pass every rule and, when quick text is set, some column (hidden ones too)
        /// must contain that text, ignoring case; with no rules and no text, every row passes.
        /// </summary>
        private bool Matches(object item)
        {
            return _rules.All(rule => MatchesRule(item, rule))
                && (_quickFilter.Length == 0
                    || _columns.Any(c => FormatValue(c.PropertyInfo.GetValue(item)).Contains(_quickFilter, StringComparison.CurrentCultureIgnoreCase)));
        }

        private bool MatchesRule(object item, FilterRule rule)
        {
            // A rule naming a column the current type doesn't have is ignored rather than failed.
            var column = _columns.FirstOrDefault(c => c.Name.Equals(rule.ColumnName, StringComparison.OrdinalIgnoreCase));
            if (column is null)
            {
                return true;
            }

            var value = column.PropertyInfo.GetValue(item);
            var type = Nullable.GetUnderlyingType(column.PropertyInfo.PropertyType) ?? column.PropertyInfo.PropertyType;
            var text = FormatValue(value);

            // For IsEmpty, a Value of true asks for blank text (null, empty or whitespace), and
            // any other Value asks for text that isn't blank.
            if (rule.Comparison == FilterComparison.IsEmpty)
            {
                return string.IsNullOrWhiteSpace(text) == (rule.Value is true);
            }

            // The default arm is NotEmpty, meaning any non-null value.
            if (rule.Value is BooleanFilterValue boolean)
            {
                return boolean switch
                {
                    BooleanFilterValue.True => value is true,
                    BooleanFilterValue.False => value is false,
                    BooleanFilterValue.Empty => value is null,
                    _ => value is not null
                };
            }

            // A single string is IEnumerable<char>, not IEnumerable<string>, so it goes on to the
            // branches below. Any comparison other than the four text ones, EqualsAny included,
            // means equal to one of the values.
            if (rule.Value is IEnumerable<string> values)
            {
                return rule.Comparison switch
                {
                    FilterComparison.ContainsAny => values.Any(v => text.Contains(v, StringComparison.CurrentCultureIgnoreCase)),
                    FilterComparison.NotContainsAny => !values.Any(v => text.Contains(v, StringComparison.CurrentCultureIgnoreCase)),
                    FilterComparison.StartsWithAny => values.Any(v => text.StartsWith(v, StringComparison.CurrentCultureIgnoreCase)),
                    FilterComparison.EndsWithAny => values.Any(v => text.EndsWith(v, StringComparison.CurrentCultureIgnoreCase)),
                    _ => values.Any(v => EqualsValue(value, type, v, text))
                };
            }

            // Ordered comparison for numbers and date/time values; Contains, StartsWith and
            // EndsWith on such columns go to the text branch instead, so Contains "23" matches
            // 1234.
            if (IsRangeComparableType(type) && rule.Comparison is not (FilterComparison.Contains or FilterComparison.StartsWith or FilterComparison.EndsWith))
            {
                // With a null value or a bound that won't convert, only NotEquals on a null value
                // passes; GreaterThan on null fails, as does any comparison whose bound won't
                // convert.
                if (value is not IComparable comparable || !TryConvert(rule.Value, type, out var bound))
                {
                    return rule.Comparison == FilterComparison.NotEquals && value is null;
                }

                if (value is DateTime dateTime)
                {
                    comparable = dateTime.Date; // a picked date (00:00) means that whole day, as SqlFilterBuilder.BuildDateTimeClause reads it
                }

                // Between includes both ends and fails when ValueTo doesn't convert: 10 to 20
                // keeps 10, 15 and 20 but not 21. Any comparison not listed is treated as
                // equality.
                var order = comparable.CompareTo(bound);
                return rule.Comparison switch
                {
                    FilterComparison.NotEquals => order != 0,
                    FilterComparison.GreaterThan => order > 0,
                    FilterComparison.GreaterOrEqual => order >= 0,
                    FilterComparison.LessThan => order < 0,
                    FilterComparison.LessOrEqual => order <= 0,
                    FilterComparison.Between => order >= 0 && TryConvert(rule.ValueTo, type, out var upper) && comparable.CompareTo(upper) <= 0,
                    _ => order == 0
                };
            }

            // For text types, and for text comparisons on any type, the rule value is formatted
            // the way the cell is and compared ignoring case.
            var expected = FormatValue(rule.Value);
            return rule.Comparison switch
            {
                FilterComparison.Contains => text.Contains(expected, StringComparison.CurrentCultureIgnoreCase),
                FilterComparison.StartsWith => text.StartsWith(expected, StringComparison.CurrentCultureIgnoreCase),
                FilterComparison.EndsWith => text.EndsWith(expected, StringComparison.CurrentCultureIgnoreCase),
                FilterComparison.NotEquals => !EqualsValue(value, type, rule.Value, text),
                _ => EqualsValue(value, type, rule.Value, text)
            };
        }

        /// <summary>
        /// For a non-string type, an expected value that converts is compared to the cell value
        /// with Equals, so 5 matches "5"; otherwise the formatted texts are compared, ignoring
        /// case.
        /// </summary>
        private static bool EqualsValue(object? value, Type type, object? expected, string text)
        {
            return type != typeof(string) && TryConvert(expected, type, out var converted)
                ? Equals(value, converted)
                : string.Equals(text, FormatValue(expected), StringComparison.CurrentCultureIgnoreCase);
        }

        private static bool TryConvert(object? raw, Type type, out object? result)
        {
            // Null converts to nothing and gives false, as does any text the parser rejects.
            result = null;
            if (raw is null)
            {
                return false;
            }

            // A value that is already of the type is used as it is, with no trip through text.
            if (type.IsInstanceOfType(raw))
            {
                result = raw;
                return true;
            }

            // Anything else is formatted in the current culture and parsed back, so "1,5" becomes
            // the decimal 1.5 under a culture whose decimal separator is a comma; a DateTime for a
            // DateOnly column and a TimeSpan for a TimeOnly column convert directly.
            var text = FormatValue(raw);
            var culture = CultureInfo.CurrentCulture;
            try
            {
                result = type.IsEnum ? Enum.Parse(type, text, ignoreCase: true)
                    : type == typeof(Guid) ? Guid.Parse(text)
                    : type == typeof(DateOnly) ? raw is DateTime date ? DateOnly.FromDateTime(date) : DateOnly.Parse(text, culture)
                    : type == typeof(TimeOnly) ? raw is TimeSpan time ? TimeOnly.FromTimeSpan(time) : TimeOnly.Parse(text, culture)
                    : type == typeof(TimeSpan) ? TimeSpan.Parse(text, culture)
                    : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, culture)
                    : Convert.ChangeType(text, type, culture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// The one text form used by search, rules and export: the current culture for formattable
        /// values and empty for null.
        /// </summary>
        private static string FormatValue(object? value) => value switch
        {
            null => string.Empty,
            IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture),
            _ => value.ToString() ?? string.Empty
        };

        public sealed class DataGridStateChangedEventArgs(object? row, int selectedRowsCount) : EventArgs
        {
            public object? Row { get; } = row;
            public int SelectedRowsCount { get; } = selectedRowsCount;
        }

        public sealed class Column
        {
            /// <summary>
            /// The title gets a space before each capital that follows a lowercase letter or digit,
            /// so OrderDate becomes Order Date and ID stays ID; the cell binds one way to the
            /// property of that name.
            /// </summary>
            internal Column(DataGridView root, PropertyInfo propertyInfo, int index)
            {
                Root = root;
                PropertyInfo = propertyInfo;
                Index = index;
                Title = Regex.Replace(propertyInfo.Name, "(?<=[a-z0-9])([A-Z])", " $1");
                TableColumn = new TableViewTextColumn
                {
                    Header = Title,
                    Binding = new Binding { Path = new PropertyPath(propertyInfo.Name), Mode = BindingMode.OneWay }
                };
            }

            public DataGridView Root { get; }
            public PropertyInfo PropertyInfo { get; }
            public int Index { get; }
            public string Name => PropertyInfo.Name;
            public string Title { get; }
            public bool IsHiden { get; set; }
            public double Width => TableColumn.ActualWidth;
            /// <summary>
            /// Left edge within the table, as the sum of the widths of the visible columns that
            /// come before this one.
            /// </summary>
            public double LeftOnScreen => Root._columns.Where(c => !c.IsHiden && c.Index < Index).Sum(c => c.Width);
            internal TableViewTextColumn TableColumn { get; }
        }

        /// <summary>
        /// Value holds a bool for IsEmpty, a BooleanFilterValue, a list of strings for the Any
        /// comparisons, or a single value; only Between reads ValueTo.
        /// </summary>
        public sealed record FilterRule(string ColumnName, FilterComparison Comparison, object? Value, object? ValueTo);

        public enum FilterComparison
        {
            Contains,
            ContainsAny,
            NotContainsAny,
            StartsWith,
            StartsWithAny,
            EndsWith,
            EndsWithAny,
            Equals,
            EqualsAny,
            NotEquals,
            GreaterThan,
            GreaterOrEqual,
            LessThan,
            LessOrEqual,
            Between,
            IsEmpty
        }

        /// <summary>
        /// Used on bool columns: True and False match the value, Empty matches null and NotEmpty
        /// matches any non-null value.
        /// </summary>
        public enum BooleanFilterValue
        {
            True,
            False,
            Empty,
            NotEmpty
        }
    }
}
