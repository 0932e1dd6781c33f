/*
 * Checks that the generated token dictionaries match their XAML sources, entry by entry, in count,
 * key and value. It also checks that a density preference resolves to spatial metrics for this
 * device. Finally, it checks that those metrics are written into a resource dictionary under seven
 * keys.
 */
using System.Globalization;
using System.Xml.Linq;
using Core.Maui.Resources.Themes.Generated;
using Core.Maui.Spatial;
using Core.Presentation.Spatial;

namespace Core.Maui.Tests;

public class TokenAndSpatialResourceTests
{
    /// <summary>
    /// Each case pairs the XAML file name with a factory, so every case builds a fresh dictionary.
    /// </summary>
    public static TheoryData<string, Func<ResourceDictionary>> Dictionaries => new()
    {
        { "Elevation", () => new Elevation() },
        { "Motion", () => new Motion() },
        { "Radius", () => new Radius() },
    };

    [Theory]
    [MemberData(nameof(Dictionaries))]
    public void TokenDictionaryLoadsEveryKeyWithItsValue(string name, Func<ResourceDictionary> create)
    {
        // Every child element of the XAML root is treated as one resource entry.
        var expected = XDocument.Load(TestHelpers.RepoFile($"src/Core.Maui/Resources/Themes/Generated/{name}.xaml")).Root!.Elements().ToList();
        var dictionary = create();

        Assert.Equal(expected.Count, dictionary.Count);
        foreach (var entry in expected)
        {
            // Double elements are parsed with the invariant culture, so the decimal point is read
            // the same way on any locale. Other entries are compared as their raw text.
            object value = entry.Name.LocalName == "Double" ? double.Parse(entry.Value, CultureInfo.InvariantCulture) : entry.Value;
            // Keys are read from the Key attribute in the XAML 2009 namespace, i.e. x:Key.
            Assert.Equal(value, dictionary[entry.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2009/xaml"))!.Value]);
        }
    }

    [Fact]
    public void DensityPreferenceResolvesForThisDeviceAndWritesTheSevenKeys()
    {
        // Essentials reports an unknown idiom and platform off-device: a touch posture on the Windows fallback.
        var expected = SpatialDensityMetrics.Resolve(SpatialDensity.Comfortable, PointerPosture.Touch, TargetPlatform.Windows);
        Assert.Equal(expected, MauiSpatialMetrics.ForPreference("comfortable"));
        // A null preference on this non-desktop device falls back to Standard, so it matches
        // For(Standard).
        Assert.Equal(MauiSpatialMetrics.For(SpatialDensity.Standard), MauiSpatialMetrics.ForPreference(null));

        var resources = new ResourceDictionary();
        Assert.Equal(expected, MauiSpatialResources.ApplyForPreference(resources, "comfortable"));
        // The seven values are compared as objects in key order, because the dictionary indexer
        // returns object.
        Assert.Equal(
            new object[] { expected.GroupGap, expected.ComponentGap, expected.InlineGap, expected.ContentInset, expected.IconSize, expected.NavigationRowEnvelope, expected.InteractiveTargetFloor },
            new[] { "DensityGroupGap", "DensityComponentGap", "DensityInlineGap", "DensityContentInset", "DensityIconSize", "DensityNavigationRowEnvelope", "DensityInteractiveTargetFloor" }.Select(key => resources[key]));

        // Applying again overwrites the same seven keys rather than adding new ones, so the count
        // stays at seven.
        MauiSpatialResources.Apply(resources, MauiSpatialMetrics.For(SpatialDensity.Compact));
        Assert.Equal(7, resources.Count);
        Assert.Equal(MauiSpatialMetrics.For(SpatialDensity.Compact).GroupGap, resources["DensityGroupGap"]);
        // A null dictionary is rejected with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => MauiSpatialResources.Apply(null!, expected));
    }
}
