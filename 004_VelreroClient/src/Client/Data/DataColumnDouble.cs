/*
 * Stores one nullable double per row, parsed from text with double.TryParse and printed with
 * ValueFormat, which defaults to two decimal places; null marks an empty cell.
 */
namespace Velrero.Client.Data;

public sealed class DataColumnDouble : DataColumnBase
{
    public List<double?> Values { get; } = new();

    public override Type DataType => typeof(double);
    public override int RowCount => Values.Count;

    public DataColumnDouble(
        string key,
        string header,
        int initialRowCount = 0)
        : base(key, header)
    {
        ValueFormat = "0.00";

        for (int i = 0; i < initialRowCount; i++)
            Values.Add(null);
    }

    protected override string FormatValue(int rowIndex)
    {
        double? value = Values[rowIndex];
        if (value is null)
            return null;

        // With "0.00", 2.5 prints "2.50" and 1234.567 prints "1234.57"; only the text is rounded,
        // and the stored value keeps full precision.
        return value.Value.ToString(
            string.IsNullOrWhiteSpace(ValueFormat)
                ? "0.00"
                : ValueFormat);
    }

    public override void SetValue(int rowIndex, string value)
    {
        ValidateRowIndex(rowIndex);

        if (string.IsNullOrWhiteSpace(value))
        {
            Values[rowIndex] = null;
            return;
        }

        // Parsing follows the current culture, so a separator that is decimal on one machine may
        // be read as a thousands separator or rejected on another; failures throw and leave the
        // cell unchanged.
        if (!double.TryParse(value, out double parsed))
            throw new FormatException($"Value '{value}' is not a valid double.");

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

        // Only a boxed double matches; a boxed float or int throws InvalidCastException instead of
        // widening.
        if (value is double typed)
        {
            Values[rowIndex] = typed;
            return;
        }

        throw new InvalidCastException($"Column '{Key}' expects double.");
    }

    // Adds an empty cell value
    public override void AddEmpty()
    {
        Values.Add(null);
    }
}
