// Plain stand-in for .NET MAUI, written for Core.Maui: property bags with change notification,
// binding contexts that flow down the tree, and {Binding Path} bindings to a view model.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object?> _values = new();
        private readonly List<(PropertyInfo Target, string Path, bool TwoWay)> _bindings = new();
        private object? _bindingContext;
        private bool _hasOwnBindingContext;
        private INotifyPropertyChanged? _observedSource;
        private bool _updatingSource;

        public event PropertyChangedEventHandler? PropertyChanged;

        public object? BindingContext
        {
            get => _bindingContext;
            set
            {
                _hasOwnBindingContext = value is not null;
                ApplyBindingContext(value);
            }
        }

        protected T Get<T>(T defaultValue, [CallerMemberName] string name = "") =>
            _values.TryGetValue(name, out var value) ? (T)value! : defaultValue;

        protected void Set<T>(T value, [CallerMemberName] string name = "")
        {
            if (_values.TryGetValue(name, out var old) && Equals(old, value))
                return;
            _values[name] = value;
            OnPropertyChanged(name);
        }

        internal void SetAttached<T>(string key, T value) => Set(value, key);

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (_updatingSource || _bindingContext is null)
                return;
            foreach (var binding in _bindings.Where(b => b.TwoWay && b.Target.Name == propertyName))
                FindProperty(_bindingContext.GetType(), binding.Path)?.SetValue(_bindingContext, binding.Target.GetValue(this));
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        internal void InheritBindingContext(object? context)
        {
            if (!_hasOwnBindingContext)
                ApplyBindingContext(context);
        }

        /// <summary>Binds a property of this object to a path of its binding context; Entry.Text and CheckBox.IsChecked write back.</summary>
        internal void SetBinding(PropertyInfo target, string path)
        {
            // Only Entry.Text and CheckBox.IsChecked write back here. In MAUI each bindable
            // property has its own default mode, and others such as Switch.IsToggled and
            // Slider.Value are two-way as well.
            _bindings.Add((target, path, this is Entry && target.Name == nameof(Entry.Text) || this is CheckBox && target.Name == nameof(CheckBox.IsChecked)));
            ApplyBindingContext(_bindingContext);
        }

        /// <summary>Finds a property on a type and then on its interfaces, so default interface members bind.</summary>
        internal static PropertyInfo? FindProperty(Type type, string name) =>
            type.GetProperty(name) ?? type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p is not null);

        private void ApplyBindingContext(object? context)
        {
            if (_observedSource is not null)
                _observedSource.PropertyChanged -= OnSourcePropertyChanged;
            _bindingContext = context;
            _observedSource = _bindings.Count > 0 ? context as INotifyPropertyChanged : null;
            if (_observedSource is not null)
                _observedSource.PropertyChanged += OnSourcePropertyChanged;
            RefreshBindings(null);
            OnBindingContextChanged();
        }

        private void OnSourcePropertyChanged(object? sender, PropertyChangedEventArgs e) => RefreshBindings(e.PropertyName);

        private void RefreshBindings(string? changedPath)
        {
            if (_bindingContext is null)
                return;
            foreach (var (target, path, _) in _bindings.ToList())
            {
                if (!string.IsNullOrEmpty(changedPath) && changedPath != path)
                    continue;
                var source = FindProperty(_bindingContext.GetType(), path)
                    ?? throw new InvalidOperationException($"Binding: {_bindingContext.GetType().Name} has no property '{path}'.");
                _updatingSource = true;
                try { target.SetValue(this, source.GetValue(_bindingContext)); }
                finally { _updatingSource = false; }
            }
        }
    }

    public abstract class Element : BindableObject, IVisualTreeElement
    {
        internal Dictionary<string, object>? NameScope;

        public Element? Parent { get; private set; }

        public string? AutomationId { get => Get<string?>(null); set => Set(value); }

        internal virtual IEnumerable<Element?> VisualChildren => [];

        internal virtual IEnumerable<Element?> LogicalChildren => VisualChildren;

        IReadOnlyList<IVisualTreeElement> IVisualTreeElement.GetVisualChildren() => VisualChildren.OfType<IVisualTreeElement>().ToList();

        internal void Adopt(Element? child)
        {
            if (child is null)
                return;
            child.Parent = this;
            child.InheritBindingContext(BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren)
                child?.InheritBindingContext(BindingContext);
        }
    }

    /// <summary>A list of child elements that adopts each one added.</summary>
    public sealed class ElementCollection<T>(Element owner) : Collection<T> where T : Element
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            owner.Adopt(item);
        }
    }

    public static class NameScopeExtensions
    {
        /// <summary>Finds an element by its x:Name in the XAML that loaded this element's page or view.</summary>
        public static T FindByName<T>(this Element element, string name)
        {
            for (Element? scope = element; scope is not null; scope = scope.Parent)
                if (scope.NameScope?.TryGetValue(name, out var found) == true)
                    return (T)found;
            return default!;
        }
    }
}
