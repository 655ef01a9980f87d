/*
 * Holds one byte array per row and reads and writes cells as hexadecimal text; null marks an empty
 * cell.
 */
namespace Velrero.Client.Data;

public sealed class DataColumnByteArray : DataColumnBase
{
    public List<byte[]> Values { get; } = new();
    public override Type DataType => typeof(byte[]);
    public override int RowCount => Values.Count;

    public DataColumnByteArray(
        string key,
        string header,
        int initialRowCount = 0)
        : base(key, header)
    {
        ValueFormat = "HEX";

        for (int i = 0; i < initialRowCount; i++)
            Values.Add(null);
    }

    protected override string FormatValue(int rowIndex)
    {
        byte[] value = Values[rowIndex];
        if (value is null)
            return null;

        // Bytes {0x0A, 0xFF} render as "0AFF", with no separators or prefix; an empty array gives
        // an empty string.
        return Convert.ToHexString(value);
    }

    public override void SetValue(int rowIndex, string value)
    {
        ValidateRowIndex(rowIndex);

        if (string.IsNullOrWhiteSpace(value))
        {
            Values[rowIndex] = null;
            return;
        }

        // Input such as "0x0a ff" or "0A-FF" is normalized to "0aff" first, so both decode to
        // {0x0A, 0xFF}.
        string normalized = NormalizeHex(value);

        // Any decoding failure, such as an odd digit count like "ABC", is rethrown as
        // FormatException and leaves the cell unchanged.
        try
        {
            Values[rowIndex] = Convert.FromHexString(normalized);
        }
        catch
        {
            throw new FormatException($"Value '{value}' is not a valid hex byte array.");
        }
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

        if (value is byte[] typed)
        {
            Values[rowIndex] = typed;
            return;
        }

        throw new InvalidCastException($"Column '{Key}' expects byte[].");
    }

    // Adds an empty cell value
    public override void AddEmpty()
    {
        Values.Add(null);
    }

    /// <summary>
    /// Spaces and dashes are removed anywhere before a single leading "0x" (in any case) is
    /// stripped, so "-0x1F" becomes "0x1F" and then "1F".
    /// </summary>
    private static string NormalizeHex(string value)
    {
        string normalized = value
            .Trim()
            .Replace(" ", "")
            .Replace("-", "");

        if (normalized.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            normalized = normalized[2..];

        return normalized;
    }
}
