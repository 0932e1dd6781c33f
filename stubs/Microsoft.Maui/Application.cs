// Plain stand-in for .NET MAUI, written for Core.Maui: the application, its windows, resource
// dictionaries and styles. The Application sets Essentials' main thread (one UI thread: an action
// runs at once) and AppInfo (the entry assembly), as MAUI's own core does on a real host.
using System.Collections;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls
{
    public class Application : Element
    {
        private readonly List<Window> _windows = new();

        public Application()
        {
            MainThread.SetCustomImplementation(() => true, action => action());
            AppInfo.SetCurrent(new EntryAssemblyAppInfo());
            Current = this;
        }

        public static Application? Current { get; set; }

        public ResourceDictionary Resources { get; set; } = new();

        public IReadOnlyList<Window> Windows => _windows;

        internal void AddWindow(Window window) => _windows.Add(window);

        private sealed class EntryAssemblyAppInfo : IAppInfo
        {
            private readonly AssemblyName _entry = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName();

            public string PackageName => _entry.Name ?? string.Empty;
            public string Name => _entry.Name ?? string.Empty;
            public Version Version => _entry.Version ?? new Version(1, 0);
            public string VersionString => Version.ToString(3);
            public string BuildString => Version.Revision.ToString();
            /// <summary>
            /// This stub always reports a light theme, an unpackaged app and left-to-right layout,
            /// whereas MAUI's AppInfo reports the device's actual settings.
            /// </summary>
            public AppTheme RequestedTheme => AppTheme.Light;
            public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
            public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

            /// <summary>
            /// Does nothing in this stub; in MAUI it opens the app's settings page on the device.
            /// </summary>
            public void ShowSettingsUI()
            {
            }
        }
    }

    /// <summary>A window shows one page at a time and gives it its size.</summary>
    public class Window : Element
    {
        private Page? _page;
        private double _width = -1;
        private double _height = -1;

        public Window(Page page)
        {
            Application.Current?.AddWindow(this);
            Page = page;
        }

        public event EventHandler? SizeChanged;

        public Page? Page
        {
            get => _page;
            set
            {
                if (_page is not null)
                {
                    _page.SendDisappearing();
                    _page.Window = null;
                }
                _page = value;
                if (_page is null)
                    return;
                _page.Window = this;
                _page.SetSize(_width, _height);
                _page.SendAppearing();
            }
        }

        public double Width { get => _width; set => Resize(value, _height); }

        public double Height { get => _height; set => Resize(_width, value); }

        private void Resize(double width, double height)
        {
            _width = width;
            _height = height;
            _page?.SetSize(width, height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public int Count => _values.Count;

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => _values[key] = value;
        }

        public void Add(string key, object value) => _values.Add(key, value);

        /// <summary>Looks a key up here, then in the merged dictionaries, last merged first.</summary>
        public bool TryGetValue(string key, out object value)
        {
            if (_values.TryGetValue(key, out value!))
                return true;
            foreach (var merged in MergedDictionaries.Reverse())
                if (merged.TryGetValue(key, out value))
                    return true;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Type? TargetType { get; set; }

        public List<Setter> Setters { get; } = new();

        internal void ApplyTo(BindableObject target)
        {
            foreach (var setter in Setters)
                target.GetType().GetProperty(setter.Property)!.SetValue(target, setter.Value);
        }
    }

    /// <summary>Sets one property, named as in XAML, to a value already converted for the style's target type.</summary>
    public sealed class Setter
    {
        /// <summary>
        /// A string naming a CLR property that ApplyTo sets by reflection; MAUI's Setter.Property
        /// is a BindableProperty.
        /// </summary>
        public string Property { get; set; } = string.Empty;

        public object? Value { get; set; }
    }
}
