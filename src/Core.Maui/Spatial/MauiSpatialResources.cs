using Microsoft.Maui.Controls;
using Core.Presentation.Spatial;

namespace Core.Maui.Spatial
{
    /// <summary>
    /// Writes a <see cref="SpatialDensityMetrics"/> into a MAUI
    /// <see cref="ResourceDictionary"/> as named resource entries so execution
    /// views can bind spacing, size, and target floors directly — for example
    /// <c>Padding="{DynamicResource DensityContentInset}"</c> — instead of
    /// hard-coding measurements or declaring one page family per density.
    ///
    /// This writes raw resources only.
    /// </summary>
    public static class MauiSpatialResources
    {
        public const string GroupGapKey = "DensityGroupGap";
        public const string ComponentGapKey = "DensityComponentGap";
        public const string InlineGapKey = "DensityInlineGap";
        public const string ContentInsetKey = "DensityContentInset";
        public const string IconSizeKey = "DensityIconSize";
        public const string NavigationRowEnvelopeKey = "DensityNavigationRowEnvelope";
        public const string InteractiveTargetFloorKey = "DensityInteractiveTargetFloor";

        /// <summary>
        /// Overwrites the dimension entries each call, so it composes with a
        /// later density switch that calls it again for the new metrics.
        /// </summary>
        public static void Apply(ResourceDictionary resources, SpatialDensityMetrics metrics)
        {
            ArgumentNullException.ThrowIfNull(resources);
            ArgumentNullException.ThrowIfNull(metrics);

            resources[GroupGapKey] = metrics.GroupGap;
            resources[ComponentGapKey] = metrics.ComponentGap;
            resources[InlineGapKey] = metrics.InlineGap;
            resources[ContentInsetKey] = metrics.ContentInset;
            resources[IconSizeKey] = metrics.IconSize;
            resources[NavigationRowEnvelopeKey] = metrics.NavigationRowEnvelope;
            resources[InteractiveTargetFloorKey] = metrics.InteractiveTargetFloor;
        }

        /// <summary>
        /// Convenience for startup: resolves a persisted density preference and
        /// applies it in one step, returning the resolved metrics for callers
        /// that also need them directly.
        /// </summary>
        public static SpatialDensityMetrics ApplyForPreference(ResourceDictionary resources, string? storedPreference)
        {
            var metrics = MauiSpatialMetrics.ForPreference(storedPreference);
            Apply(resources, metrics);
            return metrics;
        }
    }
}
