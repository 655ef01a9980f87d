/*
 * Shows a product's article data and its packaging dimensions for the Su, Pu and Hn groups,
 * reading them by key through ProductRecord and writing each value as text into a display field.
 * Load fetches the record, fills or blanks the fields and then resets the change flag, while
 * Reload repeats the last key or falls back to Clear. Every change to the flag raises StateChanged
 * so the host can re-read HasChanges and CanSave. Because CanEdit is fixed at false, CanSave is
 * always false and Save only resets the flag.
 */
#nullable disable
using System;
using Microsoft.UI.Xaml.Controls;
using Velrero.Data.Records;

namespace Velrero.Client.Views;

public sealed partial class ProductDimensionsView : UserControl, IView
{
    /// <summary>
    /// Last key passed to Load; Clear sets it back to null, which makes Reload clear instead of
    /// fetching.
    /// </summary>
    private string _currentKey;
    /// <summary>
    /// Changed only through MarkChanged and MarkSaved, so each change is paired with a StateChanged
    /// notification.
    /// </summary>
    private bool _hasChanges;

    /// <summary>
    /// Raised on every MarkChanged or MarkSaved call, even when the flag already held that value.
    /// </summary>
    public event EventHandler StateChanged;

    public bool HasChanges => _hasChanges;
    public bool CanSave => CanEdit && HasChanges;
    /// <summary>
    /// Constant false, so CanSave stays false whatever HasChanges reports.
    /// </summary>
    public bool CanEdit => false;

    public ProductDimensionsView()
    {
        InitializeComponent();
        // Blanks every field so the view shows nothing before the first Load.
        ClearProductValues();
    }

    public void Clear()
    {
        _currentKey = null;
        ClearProductValues();
        // Resetting the flag after blanking tells the host that nothing is pending.
        MarkSaved();
    }

    public void Reload()
    {
        // Whitespace counts as no key, so a key of "  " clears the view rather than querying for
        // it.
        if (string.IsNullOrWhiteSpace(_currentKey))
        {
            Clear();
            return;
        }

        Load(_currentKey);
    }

    public void Load(string key)
    {
        _currentKey = key;
        // Blocks the calling thread until the lookup finishes, so fields are filled before Load
        // returns.
        var result = ProductRecord.GetDimensionsInformation(key).GetAwaiter().GetResult();

        // A failed lookup and a successful one with no item both take the else branch.
        if (result.Success && result.Item is not null)
        {
            LoadProductValues(result.Item);
        }
        else
        {
            ClearProductValues();
            // Written after the clear so the requested key stays visible: key "A100" with no
            // record shows "A100" and leaves every other field blank.
            ArticleNumberProperty.Value = key;
        }

        // Runs in both branches, so a fresh load never reports changes.
        MarkSaved();
    }

    public void Save()
    {
        // Nothing is persisted here; the only effect is clearing the flag and raising
        // StateChanged.
        MarkSaved();
    }

    public void MarkChanged()
    {
        _hasChanges = true;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    public void MarkSaved()
    {
        _hasChanges = false;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void LoadProductValues(ProductRecord product)
    {
        // Text fields fall back to an empty string and numeric fields go through Text; Artnr is
        // assigned without a fallback.
        ArticleNameProperty.Value = product.ArticleName ?? string.Empty;
        ArticleNumberProperty.Value = product.Artnr;
        DimensionsCheckedProperty.Value = DateText(product.ArticleDimensionsChecked);

        SuPackagingProperty.Value = product.PackagingSu ?? string.Empty;
        SuQuantityProperty.Value = Text(product.SuQuantity);
        SuWeightGrossProperty.Value = Text(product.SuWeightGross);
        SuWeightNetProperty.Value = Text(product.SuWeightNet);
        SuLengthProperty.Value = Text(product.SuLength);
        SuHeightProperty.Value = Text(product.SuHeight);
        SuWidthProperty.Value = Text(product.SuWidth);
        SuVolumeProperty.Value = Text(product.SuVolume);
        SuStackLimitProperty.Value = Text(product.SuStackLimit);
        SuNestVolumeProperty.Value = Text(product.SuNestVolume);
        SuNestMaxProperty.Value = Text(product.SuNestMax);
        SuStackabilityProperty.Value = product.SuStackability ?? string.Empty;
        SuFragileProperty.Value = product.SuFragile ?? string.Empty;
        SuKeepUprightProperty.Value = product.SuKeepUpright ?? string.Empty;

        PuPackagingProperty.Value = product.PackagingPu ?? string.Empty;
        PuQuantityProperty.Value = Text(product.PuQuantity);
        PuWeightGrossProperty.Value = Text(product.PuWeightGross);
        PuWeightNetProperty.Value = Text(product.PuWeightNet);
        PuLengthProperty.Value = Text(product.PuLength);
        PuHeightProperty.Value = Text(product.PuHeight);
        PuWidthProperty.Value = Text(product.PuWidth);
        PuVolumeProperty.Value = Text(product.PuVolume);
        PuStackLimitProperty.Value = Text(product.PuStackLimit);
        PuNestVolumeProperty.Value = Text(product.PuNestVolume);
        PuNestMaxProperty.Value = Text(product.PuNestMax);
        PuStackabilityProperty.Value = product.PuStackability ?? string.Empty;
        PuFragileProperty.Value = product.PuFragile ?? string.Empty;
        PuKeepUprightProperty.Value = product.PuKeepUpright ?? string.Empty;

        HnPackagingProperty.Value = product.PackagingHn ?? string.Empty;
        HnQuantityProperty.Value = Text(product.HnQuantity);
        HnWeightGrossProperty.Value = Text(product.HnWeightGross);
        HnWeightNetProperty.Value = Text(product.HnWeightNet);
        HnLengthProperty.Value = Text(product.HnLength);
        HnHeightProperty.Value = Text(product.HnHeight);
        HnWidthProperty.Value = Text(product.HnWidth);
        HnVolumeProperty.Value = Text(product.HnVolume);
        HnStackLimitProperty.Value = Text(product.HnStackLimit);
        HnNestVolumeProperty.Value = Text(product.HnNestVolume);
        HnNestMaxProperty.Value = Text(product.HnNestMax);
        HnStackabilityProperty.Value = product.HnStackability ?? string.Empty;
        HnFragileProperty.Value = product.HnFragile ?? string.Empty;
        HnKeepUprightProperty.Value = product.HnKeepUpright ?? string.Empty;
    }

    private void ClearProductValues()
    {
        ArticleNameProperty.Value = string.Empty;
        ArticleNumberProperty.Value = string.Empty;
        DimensionsCheckedProperty.Value = string.Empty;

        // Also blanks the article number, which is why Load's else branch sets the key only after
        // calling this.
        SuPackagingProperty.Value = string.Empty;
        SuQuantityProperty.Value = string.Empty;
        SuWeightGrossProperty.Value = string.Empty;
        SuWeightNetProperty.Value = string.Empty;
        SuLengthProperty.Value = string.Empty;
        SuHeightProperty.Value = string.Empty;
        SuWidthProperty.Value = string.Empty;
        SuVolumeProperty.Value = string.Empty;
        SuStackLimitProperty.Value = string.Empty;
        SuNestVolumeProperty.Value = string.Empty;
        SuNestMaxProperty.Value = string.Empty;
        SuStackabilityProperty.Value = string.Empty;
        SuFragileProperty.Value = string.Empty;
        SuKeepUprightProperty.Value = string.Empty;

        PuPackagingProperty.Value = string.Empty;
        PuQuantityProperty.Value = string.Empty;
        PuWeightGrossProperty.Value = string.Empty;
        PuWeightNetProperty.Value = string.Empty;
        PuLengthProperty.Value = string.Empty;
        PuHeightProperty.Value = string.Empty;
        PuWidthProperty.Value = string.Empty;
        PuVolumeProperty.Value = string.Empty;
        PuStackLimitProperty.Value = string.Empty;
        PuNestVolumeProperty.Value = string.Empty;
        PuNestMaxProperty.Value = string.Empty;
        PuStackabilityProperty.Value = string.Empty;
        PuFragileProperty.Value = string.Empty;
        PuKeepUprightProperty.Value = string.Empty;

        HnPackagingProperty.Value = string.Empty;
        HnQuantityProperty.Value = string.Empty;
        HnWeightGrossProperty.Value = string.Empty;
        HnWeightNetProperty.Value = string.Empty;
        HnLengthProperty.Value = string.Empty;
        HnHeightProperty.Value = string.Empty;
        HnWidthProperty.Value = string.Empty;
        HnVolumeProperty.Value = string.Empty;
        HnStackLimitProperty.Value = string.Empty;
        HnNestVolumeProperty.Value = string.Empty;
        HnNestMaxProperty.Value = string.Empty;
        HnStackabilityProperty.Value = string.Empty;
        HnFragileProperty.Value = string.Empty;
        HnKeepUprightProperty.Value = string.Empty;
    }

    private static string Text(object value)
    {
        // Formats with the current culture, so 1.5 shows as "1,5" under a culture using a comma
        // separator; a null value gives an empty string.
        return Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
    }

    private static string DateText(DateTime? value)
    {
        // The "g" pattern gives the culture's short date followed by its short time; a missing
        // date gives an empty string.
        return value?.ToString("g", System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
    }
}
