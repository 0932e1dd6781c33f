// Plain stand-in for .NET MAUI, written for Core.Maui: pages, layouts and controls as property bags
// and events. Nothing is measured, laid out or drawn; a person's input is one call each
// (Button.SendClicked, ImageButton.SendClicked, TapGestureRecognizer.SendTapped, VisualElement.Unfocus).
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls
{
    public class VisualElement : Element
    {
        private ResourceDictionary? _resources;

        /// <summary>
        /// Raised here only from SetSize, and only when the size actually changes, because this
        /// stub runs no layout pass; in MAUI the event follows layout.
        /// </summary>
        public event EventHandler? SizeChanged;

        public event EventHandler<FocusEventArgs>? Unfocused;

        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public Color? BackgroundColor { get => Get<Color?>(null); set => Set(value); }
        public Brush? Background { get => Get<Brush?>(null); set => Set(value); }
        public double Opacity { get => Get(1.0); set => Set(value); }
        public int ZIndex { get => Get(0); set => Set(value); }
        public double WidthRequest { get => Get(-1.0); set => Set(value); }
        public double HeightRequest { get => Get(-1.0); set => Set(value); }
        public double MinimumHeightRequest { get => Get(-1.0); set => Set(value); }
        public double MaximumWidthRequest { get => Get(double.PositiveInfinity); set => Set(value); }
        public double MaximumHeightRequest { get => Get(double.PositiveInfinity); set => Set(value); }
        public double Width { get => Get(-1.0); private set => Set(value); }
        public double Height { get => Get(-1.0); private set => Set(value); }

        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }

        public Style? Style
        {
            get => Get<Style?>(null);
            set
            {
                Set(value);
                value?.ApplyTo(this);
            }
        }

        /// <summary>The person leaves the element: raises <see cref="Unfocused"/>.</summary>
        public void Unfocus() => Unfocused?.Invoke(this, new FocusEventArgs(this, false));

        internal void SetSize(double width, double height)
        {
            if (width == Width && height == Height)
                return;
            Width = width;
            Height = height;
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing in this stub, unlike MAUI, where invalidating the measure marks the element
        /// for re-measuring so the next layout pass sizes it again.
        /// </summary>
        protected void InvalidateMeasure()
        {
        }
    }

    public class View : VisualElement
    {
        public View() => GestureRecognizers = new ElementCollection<GestureRecognizer>(this);

        public Thickness Margin { get => Get(default(Thickness)); set => Set(value); }
        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }

        public IList<GestureRecognizer> GestureRecognizers { get; }

        internal override IEnumerable<Element?> LogicalChildren => VisualChildren.Concat(GestureRecognizers);
    }

    public class Page : VisualElement
    {
        public string? Title { get => Get<string?>(null); set => Set(value); }

        public Window? Window { get; internal set; }

        internal void SendAppearing() => OnAppearing();

        internal void SendDisappearing() => OnDisappearing();

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public View? Content
        {
            get => Get<View?>(null);
            set
            {
                Set(value);
                Adopt(value);
            }
        }

        public SafeAreaEdges SafeAreaEdges { get => Get(default(SafeAreaEdges)); set => Set(value); }

        internal override IEnumerable<Element?> VisualChildren => [Content];
    }

    public class NavigationPage : Page
    {
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetAttached("NavigationPage.HasNavigationBar", value);
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        public View? Content
        {
            get => Get<View?>(null);
            set
            {
                Set(value);
                Adopt(value);
            }
        }

        internal override IEnumerable<Element?> VisualChildren => [Content];
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : ContentView
    {
    }

    [ContentProperty(nameof(Content))]
    public class Border : ContentView
    {
        public Brush? Stroke { get => Get<Brush?>(null); set => Set(value); }
        public double StrokeThickness { get => Get(1.0); set => Set(value); }
        public Shape? StrokeShape { get => Get<Shape?>(null); set => Set(value); }
        public Thickness Padding { get => Get(default(Thickness)); set => Set(value); }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout : View
    {
        protected Layout() => Children = new ElementCollection<View>(this);

        public IList<View> Children { get; }

        public Thickness Padding { get => Get(default(Thickness)); set => Set(value); }

        internal override IEnumerable<Element?> VisualChildren => Children;
    }

    public abstract class StackBase : Layout
    {
        public double Spacing { get => Get(0.0); set => Set(value); }
    }

    public class VerticalStackLayout : StackBase
    {
    }

    public class HorizontalStackLayout : StackBase
    {
    }

    public class FlexLayout : Layout
    {
        public FlexWrap Wrap { get => Get(FlexWrap.NoWrap); set => Set(value); }
        public FlexDirection Direction { get => Get(FlexDirection.Row); set => Set(value); }
        public FlexJustify JustifyContent { get => Get(FlexJustify.Start); set => Set(value); }
        public FlexAlignItems AlignItems { get => Get(FlexAlignItems.Stretch); set => Set(value); }
    }

    public class Grid : Layout
    {
        public RowDefinitionCollection RowDefinitions { get; set; } = new();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();
        public double ColumnSpacing { get => Get(0.0); set => Set(value); }

        public static void SetRow(BindableObject view, int value) => view.SetAttached("Grid.Row", value);
        public static void SetColumn(BindableObject view, int value) => view.SetAttached("Grid.Column", value);
        public static void SetRowSpan(BindableObject view, int value) => view.SetAttached("Grid.RowSpan", value);
        public static void SetColumnSpan(BindableObject view, int value) => view.SetAttached("Grid.ColumnSpan", value);

        public void Add(View view, int column = 0, int row = 0)
        {
            SetColumn(view, column);
            SetRow(view, row);
            Children.Add(view);
        }
    }

    public sealed class RowDefinition(GridLength height)
    {
        public GridLength Height { get; } = height;
    }

    public sealed class ColumnDefinition(GridLength width)
    {
        public GridLength Width { get; } = width;
    }

    public sealed class RowDefinitionCollection : List<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
    {
    }

    public class Label : View
    {
        public string? Text { get => Get<string?>(null); set => Set(value); }
        public Color? TextColor { get => Get<Color?>(null); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public bool FontAutoScalingEnabled { get => Get(true); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
        public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
        public TextDecorations TextDecorations { get => Get(TextDecorations.None); set => Set(value); }
        public double LineHeight { get => Get(-1.0); set => Set(value); }
        public double CharacterSpacing { get => Get(0.0); set => Set(value); }
    }

    public class Button : View
    {
        public event EventHandler? Clicked;

        public string? Text { get => Get<string?>(null); set => Set(value); }
        public Color? TextColor { get => Get<Color?>(null); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public bool FontAutoScalingEnabled { get => Get(true); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public Color? BorderColor { get => Get<Color?>(null); set => Set(value); }
        public double BorderWidth { get => Get(-1.0); set => Set(value); }
        public int CornerRadius { get => Get(-1); set => Set(value); }
        public Thickness Padding { get => Get(default(Thickness)); set => Set(value); }
        public ICommand? Command { get => Get<ICommand?>(null); set => Set(value); }
        public object? CommandParameter { get => Get<object?>(null); set => Set(value); }

        /// <summary>The person clicks the button: when enabled, raises Clicked and runs Command with CommandParameter.</summary>
        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }

    public class ImageButton : View
    {
        public event EventHandler? Clicked;

        public ImageSource? Source { get => Get<ImageSource?>(null); set => Set(value); }
        public Aspect Aspect { get => Get(Aspect.AspectFit); set => Set(value); }
        public Thickness Padding { get => Get(default(Thickness)); set => Set(value); }

        /// <summary>The person clicks the button: when enabled, raises Clicked.</summary>
        public void SendClicked()
        {
            if (IsEnabled)
                Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Image : View
    {
        public ImageSource? Source { get => Get<ImageSource?>(null); set => Set(value); }
        public Aspect Aspect { get => Get(Aspect.AspectFit); set => Set(value); }
    }

    public class Entry : View
    {
        public string? Text { get => Get<string?>(null); set => Set(value); }
        public string? Placeholder { get => Get<string?>(null); set => Set(value); }
        public bool IsPassword { get => Get(false); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public bool FontAutoScalingEnabled { get => Get(true); set => Set(value); }
        public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
    }

    public class CheckBox : View
    {
        public bool IsChecked { get => Get(false); set => Set(value); }
        public Color? Color { get => Get<Color?>(null); set => Set(value); }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get => Get(false); set => Set(value); }
        public Color? Color { get => Get<Color?>(null); set => Set(value); }
    }

    public class BoxView : View
    {
        public Color? Color { get => Get<Color?>(null); set => Set(value); }
    }

    public abstract class GestureRecognizer : Element
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<TappedEventArgs>? Tapped;

        public ICommand? Command { get => Get<ICommand?>(null); set => Set(value); }
        public object? CommandParameter { get => Get<object?>(null); set => Set(value); }

        /// <summary>The person taps the view: runs Command with CommandParameter and raises Tapped.</summary>
        public void SendTapped(View sender)
        {
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public sealed class TappedEventArgs(object? parameter) : EventArgs
    {
        public object? Parameter { get; } = parameter;
    }

    public sealed class FocusEventArgs(VisualElement visualElement, bool isFocused) : EventArgs
    {
        public VisualElement VisualElement { get; } = visualElement;
        public bool IsFocused { get; } = isFocused;
    }

    public sealed class Command(Action<object?> execute) : ICommand
    {
        public Command(Action execute) : this(_ => execute())
        {
        }

        /// <summary>
        /// Handlers added here are dropped and the event is never raised, unlike MAUI's Command,
        /// which keeps its subscribers and raises the event from ChangeCanExecute.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// Always true in this stub, which takes no canExecute delegate; MAUI's Command also
        /// returns true when none is given, but lets a delegate decide.
        /// </summary>
        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => execute(parameter);
    }

    public static class SemanticProperties
    {
        public static void SetDescription(BindableObject bindable, string? value) => bindable.SetAttached("SemanticProperties.Description", value);
    }

    public abstract class ImageSource
    {
        /// <summary>
        /// Every non-null string becomes a FileImageSource in this stub, unlike MAUI, which makes
        /// an absolute non-file URI such as an http address into a UriImageSource.
        /// </summary>
        public static implicit operator ImageSource?(string? file) => file is null ? null : new FileImageSource(file);
    }

    public sealed class FileImageSource(string file) : ImageSource
    {
        public string File { get; } = file;
    }

    public abstract class Brush
    {
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
    }

    public sealed class SolidColorBrush(Color color) : Brush
    {
        public Color Color { get; } = color;
    }

    [ContentProperty(nameof(GradientStops))]
    public sealed class LinearGradientBrush : Brush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public List<GradientStop> GradientStops { get; } = new();
    }

    public sealed class GradientStop : Element
    {
        public Color? Color { get => Get<Color?>(null); set => Set(value); }
        public float Offset { get => Get(0f); set => Set(value); }
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract class Shape : View
    {
    }

    public sealed class RoundRectangle : Shape
    {
        public CornerRadius CornerRadius { get => Get(default(CornerRadius)); set => Set(value); }
    }
}
