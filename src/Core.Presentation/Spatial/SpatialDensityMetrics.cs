namespace Core.Presentation.Spatial;

/// <summary>Framework-neutral spacing, size and target floor for one density.</summary>
public sealed record SpatialDensityMetrics(
    double GroupGap,
    double ComponentGap,
    double InlineGap,
    double ContentInset,
    double IconSize,
    double NavigationRowEnvelope,
    double InteractiveTargetFloor)
{
    private static readonly SpatialDensityMetrics Compact = new(4, 8, 4, 12, 18, 32, 32);
    private static readonly SpatialDensityMetrics Standard = new(8, 12, 6, 16, 20, 40, 40);
    private static readonly SpatialDensityMetrics Comfortable = new(12, 16, 8, 24, 24, 48, 48);

    /// <summary>
    /// Resolves a density for a posture and platform. <see cref="SpatialDensity.Auto"/> takes the
    /// posture's default: a desktop pointer gets Compact, touch or an unknown posture Standard.
    /// Without a desktop pointer the target floor never falls below the platform's own minimum.
    /// </summary>
    public static SpatialDensityMetrics Resolve(SpatialDensity density, PointerPosture posture, TargetPlatform platform)
    {
        var metrics = density switch
        {
            SpatialDensity.Compact => Compact,
            SpatialDensity.Standard => Standard,
            SpatialDensity.Comfortable => Comfortable,
            _ => posture == PointerPosture.Desktop ? Compact : Standard,
        };
        if (posture == PointerPosture.Desktop)
            return metrics;

        var platformMinimum = platform switch
        {
            TargetPlatform.Android => 48,
            TargetPlatform.ApplePlatform => 44,
            TargetPlatform.Windows => 40,
            _ => 48,
        };
        return metrics with { InteractiveTargetFloor = Math.Max(metrics.InteractiveTargetFloor, platformMinimum) };
    }
}
