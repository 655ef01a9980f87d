/*
 * Stores one nullable boolean per row, parsing common word and digit spellings on input and
 * rendering them according to ValueFormat on output; null marks an empty cell.
 */
namespace Velrero.Client.Data;

public sealed class DataColumnBool : DataColumnBase
{
    public List<bool?> Values { get; } = new();

    public override Type DataType => typeof(bool);
    public override int RowCount => Values.Count;

    public DataColumnBool(
        string key,
        string header,
        int initialRowCount = 0)
        : base(key, header)
    {
        // Pre-fills empty (null) cells so that row indexes up to initialRowCount - 1 are valid for
        // SetValue straight away.
        for (int i = 0; i < initialRowCount; i++)
            Values.Add(null);
    }

    protected override string FormatValue(int rowIndex)
    {
        bool? value = Values[rowIndex];
        if (value is null)
            return null;

        // Any ValueFormat other than these two exact strings, including null, falls back to
        // "True"/"False"; for example true with "Yes/No" gives "Yes".
        return ValueFormat switch
        {
            "1/0" => value.Value ? "1" : "0",
            "Yes/No" => value.Value ? "Yes" : "No",
            _ => value.Value ? "True" : "False"
        };
    }

    public override void SetValue(int rowIndex, string value)
    {
        ValidateRowIndex(rowIndex);

        if (string.IsNullOrWhiteSpace(value))
        {
            Values[rowIndex] = null;
            return;
        }

        // Matching ignores case after trimming, so " YES " becomes true and "Nee" becomes false;
        // anything else, such as "2", throws and leaves the cell unchanged.
        switch (value.ToLower().Trim())
        {
            case "true":
            case "yes":
            case "ja":
            case "1":
                Values[rowIndex] = true;
                break;

            case "nee":
            case "no":
            case "false":
            case "0":
                Values[rowIndex] = false;
                break;

            default:
                throw new FormatException($"Value '{value}' is not a valid bool.");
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

        if (value is bool typed)
        {
            Values[rowIndex] = typed;
            return;
        }

        throw new InvalidCastException($"Column '{Key}' expects bool.");
    }

    // Adds an empty cell value
    public override void AddEmpty()
    {
        Values.Add(null);
    }
}
