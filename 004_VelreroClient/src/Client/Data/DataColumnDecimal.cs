/*
 * Stores one nullable decimal per row, parsed from text with decimal.TryParse and printed with
 * ValueFormat, which defaults to two decimal places; null marks an empty cell.
 */
namespace Velrero.Client.Data;

public sealed class DataColumnDecimal : DataColumnBase
{
    public List<decimal?> Values { get; } = new();

    public override Type DataType => typeof(decimal);
    public override int RowCount => Values.Count;

    public DataColumnDecimal(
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
        decimal? value = Values[rowIndex];
        if (value is null)
            return null;

        // With the "0.00" default, 3.456m prints as "3.46" and 5m as "5.00"; a blank ValueFormat
        // reverts to that pattern.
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

        // Parsing follows the current culture, so the decimal separator accepted in input depends
        // on machine settings; text that fails to parse throws and leaves the cell unchanged.
        if (!decimal.TryParse(value, out decimal parsed))
            throw new FormatException($"Value '{value}' is not a valid decimal.");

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

        // A boxed int is not a decimal, so SetRawValue(0, 5) throws InvalidCastException; callers
        // must pass 5m.
        if (value is decimal typed)
        {
            Values[rowIndex] = typed;
            return;
        }

        throw new InvalidCastException($"Column '{Key}' expects decimal.");
    }

    // Adds an empty cell value
    public override void AddEmpty()
    {
        Values.Add(null);
    }
}
