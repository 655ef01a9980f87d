/*
 * Keeps one nullable DateTime per row, parsing text with DateTime.TryParse and formatting with
 * ValueFormat, which defaults to a year-first pattern; null marks an empty cell.
 */
namespace Velrero.Client.Data;

public sealed class DataColumnDateTime : DataColumnBase
{
    public List<DateTime?> Values { get; } = new();

    public override Type DataType => typeof(DateTime);
    public override int RowCount => Values.Count;

    public DataColumnDateTime(
        string key,
        string header,
        int initialRowCount = 0)
        : base(key, header)
    {
        ValueFormat = "yyyy-MM-dd HH:mm:ss";

        for (int i = 0; i < initialRowCount; i++)
            Values.Add(null);
    }

    protected override string FormatValue(int rowIndex)
    {
        DateTime? value = Values[rowIndex];
        if (value is null)
            return null;

        // A null or whitespace ValueFormat reverts to the default pattern instead of letting
        // ToString use its general format.
        return value.Value.ToString(
            string.IsNullOrWhiteSpace(ValueFormat)
                ? "yyyy-MM-dd HH:mm:ss"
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

        // TryParse uses the current culture, so the day-month order accepted in input follows the
        // machine's settings; unparseable text throws and leaves the cell unchanged.
        if (!DateTime.TryParse(value, out DateTime parsed))
            throw new FormatException($"Value '{value}' is not a valid DateTime.");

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

        // Only an actual DateTime is accepted; a string or a DateTimeOffset throws
        // InvalidCastException rather than being converted.
        if (value is DateTime typed)
        {
            Values[rowIndex] = typed;
            return;
        }

        throw new InvalidCastException($"Column '{Key}' expects DateTime.");
    }

    // Adds an empty cell value
    public override void AddEmpty()
    {
        Values.Add(null);
    }
}
