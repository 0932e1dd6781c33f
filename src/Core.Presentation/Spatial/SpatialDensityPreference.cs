namespace Core.Presentation.Spatial;

/// <summary>Reads a persisted density preference ("system", "compact", "standard", "comfortable").</summary>
public static class SpatialDensityPreference
{
    /// <summary>
    /// Resolves a stored preference; null, "system" or an unknown string take the form-factor
    /// default: Compact on a desktop idiom, Standard anywhere else.
    /// </summary>
    public static SpatialDensity Resolve(string? storedPreference, bool isDesktopIdiom) => storedPreference switch
    {
        "compact" => SpatialDensity.Compact,
        "standard" => SpatialDensity.Standard,
        "comfortable" => SpatialDensity.Comfortable,
        _ => isDesktopIdiom ? SpatialDensity.Compact : SpatialDensity.Standard,
    };
}
