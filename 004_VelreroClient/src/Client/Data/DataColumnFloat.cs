/*
 * Stores one column of nullable float cells and converts them to and from text and boxed objects,
 * with the constructor pre-filling initialRowCount nulls and AddEmpty appending further rows.
 */
namespace Velrero.Client.Data;

public sealed class DataColumnFloat : DataColumnBase
{
    public List<float?> Values { get; } = new();

    public override Type DataType => typeof(float);
    public override int RowCount => Values.Count;

    public DataColumnFloat(
        string key,
        string header,
        int initialRowCount = 0)
        : base(key, header)
    {
        // With "0.00", 3.14159f formats as "3.14" and 2f as "2.00", so text shows two decimals
        // while the stored value keeps full precision.
        ValueFormat = "0.00";

        for (int i = 0; i < initialRowCount; i++)
            Values.Add(null);
    }

    protected override string FormatValue(int rowIndex)
    {
        float? value = Values[rowIndex];
        // A null cell yields null text rather than "0.00".
        if (value is null)
            return null;

        return value.Value.ToString(
            string.IsNullOrWhiteSpace(ValueFormat)
                ? "0.00"
                : ValueFormat);
    }

    public override void SetValue(int rowIndex, string value)
    {
        ValidateRowIndex(rowIndex);

        // Blank text sets the cell to null, which differs from zero.
        if (string.IsNullOrWhiteSpace(value))
        {
            Values[rowIndex] = null;
            return;
        }

        // float.TryParse uses the current culture, so whether "1,5" or "1.5" parses depends on the
        // machine settings.
        if (!float.TryParse(value, out float parsed))
            throw new FormatException($"Value '{value}' is not a valid float.");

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

        // The pattern needs an exact boxed float: a double 1.5 or an int 2 fails and throws below,
        // so callers pass 1.5f.
        if (value is float typed)
        {
            Values[rowIndex] = typed;
            return;
        }

        throw new InvalidCastException($"Column '{Key}' expects float.");
    }

    // Adds an empty cell value
    public override void AddEmpty()
    {
        // The new row starts empty and gets a value through SetValue or SetRawValue.
        Values.Add(null);
    }
}
