using Core.Presentation.Spatial;
using Microsoft.Maui.Devices;

namespace Core.Maui.Spatial
{
    /// <summary>
    /// Maps a running .NET MAUI device onto Core.Presentation.Spatial's
    /// framework-neutral vocabulary.
    /// </summary>
    public static class MauiSpatialMetrics
    {
        /// <summary>
        /// A desktop idiom runs with a pointer; any other idiom runs with a
        /// finger as the primary instrument.
        /// </summary>
        public static PointerPosture Posture => DeviceInfo.Idiom == DeviceIdiom.Desktop
            ? PointerPosture.Desktop
            : PointerPosture.Touch;

        public static TargetPlatform Platform => DeviceInfo.Platform == DevicePlatform.Android
            ? TargetPlatform.Android
            : DeviceInfo.Platform == DevicePlatform.iOS
                || DeviceInfo.Platform == DevicePlatform.MacCatalyst
                || DeviceInfo.Platform == DevicePlatform.macOS
                    ? TargetPlatform.ApplePlatform
                    : TargetPlatform.Windows;

        /// <summary>
        /// Whether the device reports a desktop idiom, used to resolve
        /// <see cref="SpatialDensity.Auto"/>'s form-factor default.
        /// </summary>
        public static bool IsDesktopIdiom => DeviceInfo.Idiom == DeviceIdiom.Desktop;

        public static SpatialDensityMetrics For(SpatialDensity density)
            => SpatialDensityMetrics.Resolve(density, Posture, Platform);

        /// <summary>
        /// Resolves a persisted density preference string through
        /// <see cref="SpatialDensityPreference"/> against this device's form
        /// factor and resolves the effective metrics.
        /// </summary>
        public static SpatialDensityMetrics ForPreference(string? storedPreference)
            => For(SpatialDensityPreference.Resolve(storedPreference, IsDesktopIdiom));
    }
}
