/*
 * Checks how a density is chosen and what it yields. A stored preference string maps to a density,
 * or falls back to a default that depends on whether the device is a desktop. Auto follows the
 * pointer posture, touch keeps a per-platform minimum target size, and every metric rises from
 * Compact to Comfortable.
 */
using Core.Presentation.Spatial;

namespace Core.Maui.Tests;

public class SpatialDensityTests
{
    /// <summary>
    /// Unrecognised or null stored values fall back the same way as "system": Compact on desktop
    /// and Standard otherwise. For example, "roomy" with desktop false gives Standard, and null
    /// with desktop true gives Compact.
    /// </summary>
    [Theory]
    [InlineData("compact", false, SpatialDensity.Compact)]
    [InlineData("standard", true, SpatialDensity.Standard)]
    [InlineData("comfortable", true, SpatialDensity.Comfortable)]
    [InlineData("system", true, SpatialDensity.Compact)]
    [InlineData("system", false, SpatialDensity.Standard)]
    [InlineData(null, true, SpatialDensity.Compact)]
    [InlineData("roomy", false, SpatialDensity.Standard)]
    public void StoredPreferenceResolvesOrFallsBackToTheIdiomDefault(string? stored, bool desktop, SpatialDensity expected)
        => Assert.Equal(expected, SpatialDensityPreference.Resolve(stored, desktop));

    /// <summary>
    /// Whole metric records are compared, not densities. So Auto must give exactly the values of
    /// Compact for a desktop posture and of Standard for touch or unknown, all on Windows.
    /// </summary>
    [Theory]
    [InlineData(PointerPosture.Desktop, SpatialDensity.Compact)]
    [InlineData(PointerPosture.Touch, SpatialDensity.Standard)]
    [InlineData(PointerPosture.Unknown, SpatialDensity.Standard)]
    public void AutoTakesThePosturesDefault(PointerPosture posture, SpatialDensity expected)
        => Assert.Equal(
            SpatialDensityMetrics.Resolve(expected, posture, TargetPlatform.Windows),
            SpatialDensityMetrics.Resolve(SpatialDensity.Auto, posture, TargetPlatform.Windows));

    /// <summary>
    /// An unknown posture is held to the same floor as touch. Only a desktop posture with Compact
    /// may go below it.
    /// </summary>
    [Theory]
    [InlineData(TargetPlatform.Android, 48)]
    [InlineData(TargetPlatform.ApplePlatform, 44)]
    [InlineData(TargetPlatform.Windows, 40)]
    [InlineData(TargetPlatform.Maui, 48)]
    public void TouchFloorNeverFallsBelowThePlatformMinimum(TargetPlatform platform, double minimum)
    {
        Assert.Equal(minimum, SpatialDensityMetrics.Resolve(SpatialDensity.Compact, PointerPosture.Touch, platform).InteractiveTargetFloor);
        Assert.Equal(minimum, SpatialDensityMetrics.Resolve(SpatialDensity.Compact, PointerPosture.Unknown, platform).InteractiveTargetFloor);
        Assert.True(SpatialDensityMetrics.Resolve(SpatialDensity.Compact, PointerPosture.Desktop, platform).InteractiveTargetFloor < minimum);
    }

    [Fact]
    public void MetricsGrowFromCompactToComfortable()
    {
        // Seven metrics are gathered for each density in one fixed order, so that Zip pairs each
        // metric with the same metric of the previous density.
        var sizes = new[] { SpatialDensity.Compact, SpatialDensity.Standard, SpatialDensity.Comfortable }
            .Select(density => SpatialDensityMetrics.Resolve(density, PointerPosture.Desktop, TargetPlatform.Maui))
            .Select(m => new[] { m.GroupGap, m.ComponentGap, m.InlineGap, m.ContentInset, m.IconSize, m.NavigationRowEnvelope, m.InteractiveTargetFloor })
            .ToList();
        // Growth must be strict for every metric, so an equal value between neighbouring densities
        // fails the test.
        for (var i = 1; i < sizes.Count; i++)
            Assert.All(sizes[i].Zip(sizes[i - 1]), pair => Assert.True(pair.First > pair.Second));
    }
}
