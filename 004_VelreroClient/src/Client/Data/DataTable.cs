/*
 * Stores table data column by column: each typed column class keeps a list of nullable values, one
 * per row, where null marks an empty cell. Each column converts between its stored values and text
 * through SetValue and FormatValue, and takes exact-typed objects through SetRawValue. DataTable
 * holds the columns in insertion order and looks them up by key without regard to case. It keeps
 * every column the same length as its RowCount, padding columns when they are added and appending
 * an empty cell to each column when a row is added. Every row and column index is checked against
 * the table before the call is passed to the column.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velrero.Client.Data
{
    // ----------------------------------------------------------------
    // Column for Guid
    // ----------------------------------------------------------------
    public sealed class DataColumnGuid : DataColumnBase
    {
        /// <summary>
        /// Position in this list is the row index, and RowCount is simply its length, so the column
        /// grows only by appending.
        /// </summary>
        public List<Guid?> Values { get; } = [];

        public override Type DataType => typeof(Guid);
        public override int RowCount => Values.Count;

        /// <summary>
        /// initialRowCount pre-fills empty cells so a column can match a table that already has
        /// rows; DataTable.AddColumn rejects a column longer than the table and pads a shorter one.
        /// </summary>
        public DataColumnGuid(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            // Sets the default text layout to the hyphenated 36-character Guid form; callers may
            // replace it after construction.
            ValueFormat = "D";
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        protected override string? FormatValue(int rowIndex)
        {
            Guid? val = Values[rowIndex];
            if (val is null) return null;

            // A blank ValueFormat falls back to "D", so setting the format to empty or spaces
            // still yields the hyphenated form rather than an error.
            return val.Value.ToString(string.IsNullOrWhiteSpace(ValueFormat) ? "D" : ValueFormat);
        }

        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);

            // Blank or whitespace-only text clears the cell instead of reaching the parser, so ""
            // and "   " both store null.
            if (string.IsNullOrWhiteSpace(value))
            {
                Values[rowIndex] = null;
                return;
            }

            // Guid.TryParse accepts several standard layouts, such as hyphenated, braced or plain
            // 32 hex digits, but the value is stored as a Guid, so the text read back always
            // follows ValueFormat rather than the input layout.
            if (!Guid.TryParse(value, out Guid parsed))
                throw new FormatException($"Value '{value}' is not a valid Guid.");

            Values[rowIndex] = parsed;
        }

        /// <summary>
        /// A null Guid? boxes to a null reference, so callers get either null or a boxed Guid,
        /// never a boxed empty nullable.
        /// </summary>
        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            if (value is null)
            {
                Values[rowIndex] = null;
                return;
            }

            // Only an exact Guid is accepted; a Guid given as a string must go through SetValue
            // instead.
            if (value is Guid guid)
            {
                Values[rowIndex] = guid;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects Guid.");
        }

        /// <summary>
        /// Appends an empty cell without any index check; DataTable calls this so that every column
        /// grows together.
        /// </summary>
        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // Column for int
    // ----------------------------------------------------------------
    public sealed class DataColumnInt : DataColumnBase
    {
        public List<int?> Values { get; } = [];

        public override Type DataType => typeof(int);
        public override int RowCount => Values.Count;

        public DataColumnInt(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        protected override string? FormatValue(int rowIndex)
        {
            int? val = Values[rowIndex];
            if (val is null) return null;

            // With no format the current culture's default integer text is used, so 1234 becomes
            // "1234"; a format such as "N0" can add group separators.
            return string.IsNullOrWhiteSpace(ValueFormat) ? val.Value.ToString() : val.Value.ToString(ValueFormat);
        }

        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);

            if (string.IsNullOrWhiteSpace(value))
            {
                Values[rowIndex] = null;
                return;
            }

            // int.TryParse with default styles accepts an optional sign and surrounding whitespace
            // but no group separators, so "1,234" produced by an "N0" format is rejected here, and
            // "3000000000" fails because it exceeds int.MaxValue.
            if (!int.TryParse(value, out int parsed))
                throw new FormatException($"Value '{value}' is not a valid int.");

            Values[rowIndex] = parsed;
        }

        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            if (value is null)
            {
                Values[rowIndex] = null;
                return;
            }

            // The type match is exact: a boxed long or short is not unboxed into this column, even
            // when its value would fit, and throws InvalidCastException.
            if (value is int intValue)
            {
                Values[rowIndex] = intValue;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects int.");
        }

        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // Column for long
    // ----------------------------------------------------------------
    public sealed class DataColumnLong : DataColumnBase
    {
        public List<long?> Values { get; } = [];

        public override Type DataType => typeof(long);
        public override int RowCount => Values.Count;

        public DataColumnLong(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        protected override string? FormatValue(int rowIndex)
        {
            long? val = Values[rowIndex];
            if (val is null) return null;

            // Formatting follows the same pattern as the int column: a blank ValueFormat means the
            // parameterless ToString.
            return string.IsNullOrWhiteSpace(ValueFormat) ? val.Value.ToString() : val.Value.ToString(ValueFormat);
        }

        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);

            if (string.IsNullOrWhiteSpace(value))
            {
                Values[rowIndex] = null;
                return;
            }

            // Out-of-range text such as "9223372036854775808", one past long.MaxValue, fails to
            // parse and raises FormatException rather than wrapping.
            if (!long.TryParse(value, out long parsed))
                throw new FormatException($"Value '{value}' is not a valid long.");

            Values[rowIndex] = parsed;
        }

        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            if (value is null)
            {
                Values[rowIndex] = null;
                return;
            }

            // A boxed int does not match the long pattern, so SetRawValue(row, 5) throws here; the
            // caller must pass 5L.
            if (value is long longValue)
            {
                Values[rowIndex] = longValue;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects long.");
        }

        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // Column for short
    // ----------------------------------------------------------------
    public sealed class DataColumnShort : DataColumnBase
    {
        public List<short?> Values { get; } = [];

        public override Type DataType => typeof(short);
        public override int RowCount => Values.Count;

        public DataColumnShort(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        protected override string? FormatValue(int rowIndex)
        {
            short? val = Values[rowIndex];
            if (val is null) return null;

            // A blank format gives the plain culture-default number text.
            return string.IsNullOrWhiteSpace(ValueFormat) ? val.Value.ToString() : val.Value.ToString(ValueFormat);
        }

        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);

            if (string.IsNullOrWhiteSpace(value))
            {
                Values[rowIndex] = null;
                return;
            }

            // short only holds -32768 to 32767, so "40000" fails TryParse and raises
            // FormatException.
            if (!short.TryParse(value, out short parsed))
                throw new FormatException($"Value '{value}' is not a valid short.");

            Values[rowIndex] = parsed;
        }

        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            if (value is null)
            {
                Values[rowIndex] = null;
                return;
            }

            // Only a boxed short matches; an int literal such as 7 must be cast to short first or
            // this throws.
            if (value is short shortValue)
            {
                Values[rowIndex] = shortValue;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects short.");
        }

        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // Column for string
    // ----------------------------------------------------------------
    public sealed class DataColumnString : DataColumnBase
    {
        public List<string?> Values { get; } = [];

        public override Type DataType => typeof(string);
        public override int RowCount => Values.Count;

        public DataColumnString(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        /// <summary>
        /// The stored string is returned unchanged; no ValueFormat is applied to text values.
        /// </summary>
        protected override string? FormatValue(int rowIndex) => Values[rowIndex];

        /// <summary>
        /// Unlike the other columns, blank text is not turned into null: "" and "   " are stored
        /// exactly as given, and only a null argument leaves the cell null.
        /// </summary>
        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);
            Values[rowIndex] = value;
        }

        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            // A null reference or any string is accepted; the cast handles both because null
            // converts to string? without error.
            if (value is null || value is string)
            {
                Values[rowIndex] = (string?)value;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects string.");
        }

        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // Column for TimeOnly
    // ----------------------------------------------------------------
    public sealed class DataColumnTimeOnly : DataColumnBase
    {
        public List<TimeOnly?> Values { get; } = [];

        public override Type DataType => typeof(TimeOnly);
        public override int RowCount => Values.Count;

        public DataColumnTimeOnly(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            // The default layout is 24-hour time to whole seconds, so fractions of a second are
            // left out of the text.
            ValueFormat = "HH:mm:ss";
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        protected override string? FormatValue(int rowIndex)
        {
            TimeOnly? val = Values[rowIndex];
            if (val is null) return null;

            // With the default layout, 13:05:09.5 formats as "13:05:09", so a text round trip
            // drops the half second.
            return val.Value.ToString(string.IsNullOrWhiteSpace(ValueFormat) ? "HH:mm:ss" : ValueFormat);
        }

        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);

            if (string.IsNullOrWhiteSpace(value))
            {
                Values[rowIndex] = null;
                return;
            }

            // TimeOnly.TryParse uses the current culture, so forms such as "1:05 PM" may parse
            // depending on the culture, while text that carries a date part is rejected.
            if (!TimeOnly.TryParse(value, out TimeOnly parsed))
                throw new FormatException($"Value '{value}' is not a valid TimeOnly.");

            Values[rowIndex] = parsed;
        }

        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            if (value is null)
            {
                Values[rowIndex] = null;
                return;
            }

            // Only an exact TimeOnly is accepted; a TimeSpan or DateTime of the same clock time
            // throws.
            if (value is TimeOnly to)
            {
                Values[rowIndex] = to;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects TimeOnly.");
        }

        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // Column for TimeSpan
    // ----------------------------------------------------------------
    public sealed class DataColumnTimeSpan : DataColumnBase
    {
        public List<TimeSpan?> Values { get; } = [];

        public override Type DataType => typeof(TimeSpan);
        public override int RowCount => Values.Count;

        public DataColumnTimeSpan(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            // The escaped colons are needed because custom TimeSpan formats treat an unescaped
            // colon as invalid.
            ValueFormat = @"hh\:mm\:ss";
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        protected override string? FormatValue(int rowIndex)
        {
            TimeSpan? val = Values[rowIndex];
            if (val is null) return null;

            // The hh specifier shows only the hours part of the span, 0 to 23, so a span of 1 day
            // 2 hours formats as "02:00:00" and the day is not in the text.
            return val.Value.ToString(string.IsNullOrWhiteSpace(ValueFormat) ? @"hh\:mm\:ss" : ValueFormat);
        }

        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);

            if (string.IsNullOrWhiteSpace(value))
            {
                Values[rowIndex] = null;
                return;
            }

            // TimeSpan.TryParse accepts a day part, so "1.02:00:00" stores 1 day 2 hours even
            // though the default display would show "02:00:00".
            if (!TimeSpan.TryParse(value, out TimeSpan parsed))
                throw new FormatException($"Value '{value}' is not a valid TimeSpan.");

            Values[rowIndex] = parsed;
        }

        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            if (value is null)
            {
                Values[rowIndex] = null;
                return;
            }

            if (value is TimeSpan ts)
            {
                Values[rowIndex] = ts;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects TimeSpan.");
        }

        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // Column for uint
    // ----------------------------------------------------------------
    public sealed class DataColumnUInt : DataColumnBase
    {
        public List<uint?> Values { get; } = [];

        public override Type DataType => typeof(uint);
        public override int RowCount => Values.Count;

        public DataColumnUInt(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        protected override string? FormatValue(int rowIndex)
        {
            uint? val = Values[rowIndex];
            if (val is null) return null;

            // A blank format gives the parameterless ToString, otherwise ValueFormat is passed
            // through unchanged.
            return string.IsNullOrWhiteSpace(ValueFormat) ? val.Value.ToString() : val.Value.ToString(ValueFormat);
        }

        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);

            if (string.IsNullOrWhiteSpace(value))
            {
                Values[rowIndex] = null;
                return;
            }

            // uint has no sign, so "-1" fails TryParse and raises FormatException, as does
            // anything above 4294967295.
            if (!uint.TryParse(value, out uint parsed))
                throw new FormatException($"Value '{value}' is not a valid uint.");

            Values[rowIndex] = parsed;
        }

        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            if (value is null)
            {
                Values[rowIndex] = null;
                return;
            }

            // A boxed int is not accepted even when it is non-negative; the caller must pass a
            // uint.
            if (value is uint uintValue)
            {
                Values[rowIndex] = uintValue;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects uint.");
        }

        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // Column for ulong
    // ----------------------------------------------------------------
    public sealed class DataColumnULong : DataColumnBase
    {
        public List<ulong?> Values { get; } = [];

        public override Type DataType => typeof(ulong);
        public override int RowCount => Values.Count;

        public DataColumnULong(string key, string header, int initialRowCount = 0) : base(key, header)
        {
            for (int i = 0; i < initialRowCount; i++) Values.Add(null);
        }

        protected override string? FormatValue(int rowIndex)
        {
            ulong? val = Values[rowIndex];
            if (val is null) return null;

            return string.IsNullOrWhiteSpace(ValueFormat) ? val.Value.ToString() : val.Value.ToString(ValueFormat);
        }

        public override void SetValue(int rowIndex, string? value)
        {
            ValidateRowIndex(rowIndex);

            if (string.IsNullOrWhiteSpace(value))
            {
                Values[rowIndex] = null;
                return;
            }

            // Negative text and values above ulong.MaxValue fail to parse and raise
            // FormatException.
            if (!ulong.TryParse(value, out ulong parsed))
                throw new FormatException($"Value '{value}' is not a valid ulong.");

            Values[rowIndex] = parsed;
        }

        public override object? GetRawValue(int rowIndex)
        {
            ValidateRowIndex(rowIndex);
            return Values[rowIndex];
        }

        public override void SetRawValue(int rowIndex, object? value)
        {
            ValidateRowIndex(rowIndex);

            if (value is null)
            {
                Values[rowIndex] = null;
                return;
            }

            // Only a boxed ulong matches; a boxed long or uint throws, whatever its value.
            if (value is ulong ulongValue)
            {
                Values[rowIndex] = ulongValue;
                return;
            }

            throw new InvalidCastException($"Column '{Key}' expects ulong.");
        }

        public override void AddEmpty()
        {
            Values.Add(null);
        }
    }

    // ----------------------------------------------------------------
    // DataTable class - represents a table with columns and rows
    // ----------------------------------------------------------------
    public class DataTable
    {
        /// <summary>
        /// Columns stay in insertion order and none is ever removed here, so the positions recorded
        /// in _columnIndexes stay valid.
        /// </summary>
        private readonly List<DataColumnBase> _columns = [];
        /// <summary>
        /// Maps each column key to its position in _columns; OrdinalIgnoreCase means "Id" and "ID"
        /// count as the same key.
        /// </summary>
        private readonly Dictionary<string, int> _columnIndexes = new(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyList<DataColumnBase> Columns => _columns;
        public int ColumnCount => _columns.Count;
        /// <summary>
        /// Tracked apart from the column lists; AddColumn and AddRow keep every column's length
        /// equal to this count.
        /// </summary>
        public int RowCount { get; private set; }

        // -----------------------------
        // Column management
        // -----------------------------

        public T AddColumn<T>(T column)
            where T : DataColumnBase
        {
            ArgumentNullException.ThrowIfNull(column);

            // Duplicate keys are rejected before the column is padded, so a rejected column is
            // left unchanged.
            if (_columnIndexes.ContainsKey(column.Key))
                throw new InvalidOperationException($"Column '{column.Key}' already exists.");

            // A column longer than the table cannot be trimmed, so it is refused; for example, a
            // column with 5 rows cannot join a table of 3.
            if (column.RowCount > RowCount)
                throw new InvalidOperationException(
                    $"Column '{column.Key}' has {column.RowCount} rows, but table has {RowCount} rows.");

            // Auto-fill to match table rows
            while (column.RowCount < RowCount)
                column.AddEmpty();

            // The index entry is recorded as the current count before the append, so the first
            // column gets 0 and the dictionary entry matches its list position.
            _columnIndexes.Add(column.Key, _columns.Count);
            _columns.Add(column);

            return column;
        }

        /// <summary>
        /// Builds a column from a CLR type using CreateColumn, then adds it through the generic
        /// overload, so the same duplicate check and padding apply.
        /// </summary>
        public DataColumnBase AddColumn(string key, string header, Type dataType)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(key);
            ArgumentException.ThrowIfNullOrWhiteSpace(header);
            ArgumentNullException.ThrowIfNull(dataType);

            // Nullable.GetUnderlyingType unwraps nullable value types, so typeof(int?) makes the
            // same int column as typeof(int); reference types such as string and byte[] come back
            // as null and are used as given.
            Type baseType = Nullable.GetUnderlyingType(dataType) ?? dataType;

            DataColumnBase column = CreateColumn(key, header, baseType);
            AddColumn(column);

            return column;
        }

        // -----------------------------
        // Row management
        // -----------------------------

        public int AddRow()
        {
            // Every column grows by one empty cell before RowCount is raised, keeping each
            // column's length equal to the new count.
            foreach (var column in _columns)
            {
                column.AddEmpty();
            }

            // Returns the index of the new row: a table with 3 rows gets row index 3 and then
            // reports RowCount 4.
            RowCount++;
            return RowCount - 1;
        }

        public void AddRows(int count)
        {
            // A negative count throws before any row is added; a count of 0 adds nothing.
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));

            for (int i = 0; i < count; i++)
            {
                AddRow();
            }
        }

        // -----------------------------
        // Value access (string layer only)
        // -----------------------------

        public string? GetValue(int rowIndex, int columnIndex)
        {
            // Both indexes are checked against the table, so an out-of-range row or column raises
            // ArgumentOutOfRangeException here with the table's own parameter name.
            ValidateRowIndex(rowIndex);
            ValidateColumnIndex(columnIndex);

            return _columns[columnIndex].GetValue(rowIndex);
        }

        /// <summary>
        /// The key is resolved first, so an unknown key raises KeyNotFoundException before the row
        /// index is checked.
        /// </summary>
        public string? GetValue(int rowIndex, string columnKey)
        {
            return GetValue(rowIndex, GetColumnIndex(columnKey));
        }

        /// <summary>
        /// Text is parsed by the target column; for example, "abc" sent to an int column raises
        /// FormatException and leaves the cell unchanged.
        /// </summary>
        public void SetValue(int rowIndex, int columnIndex, string? value)
        {
            ValidateRowIndex(rowIndex);
            ValidateColumnIndex(columnIndex);

            _columns[columnIndex].SetValue(rowIndex, value);
        }

        /// <summary>
        /// Resolves the key without regard to case, then takes the same checks as the index
        /// overload.
        /// </summary>
        public void SetValue(int rowIndex, string columnKey, string? value)
        {
            SetValue(rowIndex, GetColumnIndex(columnKey), value);
        }

        // -----------------------------
        // Raw value access (typed layer)
        // -----------------------------

        public object? GetRawValue(int rowIndex, int columnIndex)
        {
            // Returns the stored typed value, boxed, or null for an empty cell, without any text
            // formatting.
            ValidateRowIndex(rowIndex);
            ValidateColumnIndex(columnIndex);

            return _columns[columnIndex].GetRawValue(rowIndex);
        }

        public object? GetRawValue(int rowIndex, string columnKey)
        {
            return GetRawValue(rowIndex, GetColumnIndex(columnKey));
        }

        /// <summary>
        /// The column demands an exact type match, so a value of a wider or narrower numeric type
        /// raises InvalidCastException.
        /// </summary>
        public void SetRawValue(int rowIndex, int columnIndex, object? value)
        {
            ValidateRowIndex(rowIndex);
            ValidateColumnIndex(columnIndex);

            _columns[columnIndex].SetRawValue(rowIndex, value);
        }

        /// <summary>
        /// The key lookup happens before the value reaches the column, so a bad key fails before
        /// any type check.
        /// </summary>
        public void SetRawValue(int rowIndex, string columnKey, object? value)
        {
            SetRawValue(rowIndex, GetColumnIndex(columnKey), value);
        }

        // -----------------------------
        // Lookups
        // -----------------------------

        public DataColumnBase GetColumn(int columnIndex)
        {
            // Only the column index is checked here; a table with no columns rejects every index.
            ValidateColumnIndex(columnIndex);
            return _columns[columnIndex];
        }

        /// <summary>
        /// GetColumnIndex throws for a blank or unknown key, so the list access below never sees an
        /// invalid index.
        /// </summary>
        public DataColumnBase GetColumn(string key)
        {
            return _columns[GetColumnIndex(key)];
        }

        /// <summary>
        /// Blank keys are rejected with ArgumentException before lookup, so null, "" and whitespace
        /// never reach the dictionary.
        /// </summary>
        public int GetColumnIndex(string key)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(key);

            if (_columnIndexes.TryGetValue(key, out int index))
                return index;

            throw new KeyNotFoundException($"Column '{key}' was not found.");
        }

        // -----------------------------
        // Private helpers
        // -----------------------------

        private static DataColumnBase CreateColumn(string key, string header, Type type)
        {
            // Checks types in a fixed order and creates a column with no initial rows, which
            // AddColumn then pads to the table's row count.
            if (type == typeof(string))
                return new DataColumnString(key, header);

            if (type == typeof(int))
                return new DataColumnInt(key, header);

            if (type == typeof(uint))
                return new DataColumnUInt(key, header);

            if (type == typeof(long))
                return new DataColumnLong(key, header);

            if (type == typeof(ulong))
                return new DataColumnULong(key, header);

            if (type == typeof(short))
                return new DataColumnShort(key, header);

            if (type == typeof(float))
                return new DataColumnFloat(key, header);

            if (type == typeof(double))
                return new DataColumnDouble(key, header);

            if (type == typeof(decimal))
                return new DataColumnDecimal(key, header);

            if (type == typeof(bool))
                return new DataColumnBool(key, header);

            if (type == typeof(DateTime))
                return new DataColumnDateTime(key, header);

            if (type == typeof(DateOnly))
                return new DataColumnDateOnly(key, header);

            if (type == typeof(TimeOnly))
                return new DataColumnTimeOnly(key, header);

            if (type == typeof(TimeSpan))
                return new DataColumnTimeSpan(key, header);

            if (type == typeof(Guid))
                return new DataColumnGuid(key, header);

            // byte[] is compared as an exact array type, so other array types are not matched.
            if (type == typeof(byte[]))
                return new DataColumnByteArray(key, header);

            // Any other type, such as char or an enum, raises NotSupportedException, and no column
            // is created.
            throw new NotSupportedException($"Type '{type.Name}' is not supported.");
        }

        private void ValidateRowIndex(int rowIndex)
        {
            // Valid rows run from 0 to RowCount - 1, so on an empty table every row index fails.
            if (rowIndex < 0 || rowIndex >= RowCount)
                throw new ArgumentOutOfRangeException(nameof(rowIndex));
        }

        private void ValidateColumnIndex(int columnIndex)
        {
            // Valid columns run from 0 to ColumnCount - 1, matching the positions stored in
            // _columnIndexes.
            if (columnIndex < 0 || columnIndex >= _columns.Count)
                throw new ArgumentOutOfRangeException(nameof(columnIndex));
        }
    }
}
