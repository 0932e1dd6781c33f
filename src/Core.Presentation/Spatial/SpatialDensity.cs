namespace Core.Presentation.Spatial;

/// <summary>How much room the interface gives each control; <see cref="Auto"/> takes the form factor's default.</summary>
public enum SpatialDensity
{
    Auto,
    Compact,
    Standard,
    Comfortable,
}

/// <summary>The primary instrument the person points with.</summary>
public enum PointerPosture
{
    Unknown,
    Desktop,
    Touch,
}

/// <summary>The platform whose own minimum touch target applies; <see cref="Maui"/> when none is known.</summary>
public enum TargetPlatform
{
    Maui,
    Android,
    ApplePlatform,
    Windows,
}
