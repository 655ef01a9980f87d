/*
 * Stores one column of nullable DateOnly cells in a list indexed by row and converts them to and
 * from text and boxed objects for the shared column base. The constructor pre-fills
 * initialRowCount null cells and AddEmpty appends more, while the setters only overwrite existing
 * rows after ValidateRowIndex.
 */
namespace Velrero.Client.Data;

public sealed class DataColumnDateOnly : DataColumnBase
{
    public List<DateOnly?> Values { get; } = new();

    public override Type DataType => typeof(DateOnly);
    public override int RowCount => Values.Count;

    public DataColumnDateOnly(
        string key,
        string header,
        int initialRowCount = 0)
        : base(key, header)
    {
        // FormatValue falls back to this same pattern if ValueFormat is later set to blank.
        ValueFormat = "yyyy-MM-dd";

        for (int i = 0; i < initialRowCount; i++)
            Values.Add(null);
    }

    protected override string FormatValue(int rowIndex)
    {
        DateOnly? value = Values[rowIndex];
        // An empty cell formats as null, not as an empty string.
        if (value is null)
            return null;

        return value.Value.ToString(
            string.IsNullOrWhiteSpace(ValueFormat)
                ? "yyyy-MM-dd"
                : ValueFormat);
    }

    public override void SetValue(int rowIndex, string value)
    {
        ValidateRowIndex(rowIndex);

        // Blank or whitespace text clears the cell instead of failing.
        if (string.IsNullOrWhiteSpace(value))
        {
            Values[rowIndex] = null;
            return;
        }

        // Parsing follows the current culture; on failure the exception leaves the old cell value
        // unchanged.
        if (!DateOnly.TryParse(value, out DateOnly parsed))
            throw new FormatException($"Value '{value}' is not a valid DateOnly.");

        Values[rowIndex] = parsed;
    }

    public override object GetRawValue(int rowIndex)
    {
        ValidateRowIndex(rowIndex);
        return Values[rowIndex];
    }

    public override void SetRawValue(int rowIndex, object value)
    {
        ValidateRowIndex(rowIndex);

        if (value is null)
        {
            Values[rowIndex] = null;
            return;
        }

        // Only a boxed DateOnly matches; a DateTime or string throws below.
        if (value is DateOnly typed)
        {
            Values[rowIndex] = typed;
            return;
        }

        throw new InvalidCastException($"Column '{Key}' expects DateOnly.");
    }

    // Adds an empty cell value
    public override void AddEmpty()
    {
        // Each call grows RowCount by one.
        Values.Add(null);
    }
}
