// Plain stand-in for .NET MAUI, written for Core.Maui: the value types and enums of Microsoft.Maui
// that the library and its XAML use.
namespace Microsoft.Maui
{
    public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

        public static implicit operator Thickness(double uniformSize) => new(uniformSize);
    }

    public readonly record struct CornerRadius(double TopLeft, double TopRight, double BottomLeft, double BottomRight)
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }

        public static implicit operator CornerRadius(double uniformRadius) => new(uniformRadius);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
    {
        public static readonly GridLength Auto = new(1, GridUnitType.Auto);
        public static readonly GridLength Star = new(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }

        public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);
    }

    public enum TextAlignment { Start, Center, End, Justify }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    public enum Aspect { AspectFit, AspectFill, Fill, Center }

    [Flags]
    public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }

    [Flags]
    public enum SafeAreaRegions { None = 0, Container = 2 }

    public readonly record struct SafeAreaEdges(SafeAreaRegions Uniform);

    public sealed class Keyboard
    {
        private Keyboard()
        {
        }

        public static Keyboard Default { get; } = new();

        public static Keyboard Email { get; } = new();
    }

    /// <summary>An element of the visual tree: a page's or view's content and children.</summary>
    public interface IVisualTreeElement
    {
        /// <summary>
        /// Only the children are declared in this stub; MAUI's interface also has GetVisualParent.
        /// </summary>
        IReadOnlyList<IVisualTreeElement> GetVisualChildren();
    }
}

namespace Microsoft.Maui.Layouts
{
    public enum FlexWrap { NoWrap, Wrap, Reverse }

    public enum FlexDirection { Row, RowReverse, Column, ColumnReverse }

    public enum FlexJustify { Start, Center, End, SpaceBetween, SpaceAround, SpaceEvenly }

    public enum FlexAlignItems { Stretch, Center, Start, End }
}

namespace Microsoft.Maui.Controls
{
    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public readonly record struct LayoutOptions(LayoutAlignment Alignment)
    {
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center);
        public static readonly LayoutOptions End = new(LayoutAlignment.End);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}
