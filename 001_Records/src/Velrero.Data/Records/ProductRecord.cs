/*
 * Holds one row of the velrero.products table as a mutable record and offers two static queries
 * that read rows into it. The packaging data repeats as three parallel field groups, Su, Pu and
 * Hn, each with a packaging string, quantity, gross and net weight, length, height, width, volume,
 * stack and nest limits, three string flags and an Eans string. Both queries hand SQL text to DB
 * and return its task directly, so callers await the wrapped result rather than a bare record.
 */
using Velrero.Data.Database;

namespace Velrero.Data.Records;

public sealed class ProductRecord
{
    public string ArticleName { get; set; }
    /// <summary>
    /// Artnr is the only string given a non-null default; every other string and nullable value
    /// stays null until set, so null reads as absent rather than zero.
    /// </summary>
    public string Artnr { get; set; } = string.Empty;

    public string SalesClass { get; set; }
    public string InputGroup { get; set; }
    /// <summary>
    /// Both dates are nullable, so a row that has never been checked or received carries null
    /// instead of a default DateTime.
    /// </summary>
    public DateTime? ArticleDimensionsChecked { get; set; }
    public DateTime? LastReceived { get; set; }
    /// <summary>
    /// The best-before settings are kept as strings rather than bools, so callers compare text.
    /// </summary>
    public string BestBeforeDateUsed { get; set; }
    public string BestBeforeDateMix { get; set; }
    public decimal? PriceNl { get; set; }
    public decimal? PriceDe { get; set; }
    public decimal? PriceHc { get; set; }
    public string PackagingSu { get; set; }
    public int? SuQuantity { get; set; }
    public decimal? SuWeightGross { get; set; }
    public decimal? SuWeightNet { get; set; }
    public decimal? SuLength { get; set; }
    public decimal? SuHeight { get; set; }
    public decimal? SuWidth { get; set; }
    public decimal? SuVolume { get; set; }
    public int? SuStackLimit { get; set; }
    public decimal? SuNestVolume { get; set; }
    public int? SuNestMax { get; set; }
    public string SuStackability { get; set; }
    public string SuFragile { get; set; }
    public string SuKeepUpright { get; set; }
    public string PackagingPu { get; set; }
    public int? PuQuantity { get; set; }
    public decimal? PuWeightGross { get; set; }
    public decimal? PuWeightNet { get; set; }
    public decimal? PuLength { get; set; }
    public decimal? PuHeight { get; set; }
    public decimal? PuWidth { get; set; }
    public decimal? PuVolume { get; set; }
    public int? PuStackLimit { get; set; }
    public decimal? PuNestVolume { get; set; }
    public int? PuNestMax { get; set; }
    public string PuStackability { get; set; }
    public string PuFragile { get; set; }
    public string PuKeepUpright { get; set; }
    public string PackagingHn { get; set; }
    public int? HnQuantity { get; set; }
    public decimal? HnWeightGross { get; set; }
    public decimal? HnWeightNet { get; set; }
    public decimal? HnLength { get; set; }
    public decimal? HnHeight { get; set; }
    public decimal? HnWidth { get; set; }
    public decimal? HnVolume { get; set; }
    public int? HnStackLimit { get; set; }
    public decimal? HnNestVolume { get; set; }
    public int? HnNestMax { get; set; }
    public string HnStackability { get; set; }
    public string HnFragile { get; set; }
    public string HnKeepUpright { get; set; }
    public string SuEans { get; set; }
    public string PuEans { get; set; }
    public string HnEans { get; set; }
    public string ArticleParametersText { get; set; }
    /// <summary>
    /// Archival is a plain bool and defaults to false when the column is not filled.
    /// </summary>
    public bool Archival { get; set; }
    public DateTime? LastEventDate { get; set; }


    // -------------------------------
    // QUERY OPERATIONS
    // -------------------------------
    
    public static Task<DB.SingleResult<ProductRecord>> GetDimensionsInformation(string artnr)
    {
        // The anonymous object's property is named artnr to match the @artnr placeholder; LIMIT 1
        // caps the result at one row, and with no ORDER BY the row chosen among duplicate artnr
        // values is not fixed.
        return DB.QuerySingleAsync<ProductRecord>(
            "SELECT * FROM velrero.products WHERE artnr = @artnr LIMIT 1;",
            new { artnr });
    }

    public static Task<DB.Result<ProductRecord>> GetAll()
    {
        // There is no WHERE clause, so archival rows come back alongside active ones and the whole
        // table is read in one call.
        return DB.QueryListAsync<ProductRecord>(
            "SELECT * FROM velrero.products;"
        );
    }
}
