// Stand-in for MaterialDesignThemes.Wpf (not served here): plain controls with only the members ZenbeDex uses.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows a dialog's content over its own content; Show returns the value the dialog is closed with.
    /// </summary>
    public class DialogHost : ContentControl
    {
        private static readonly List<DialogHost> _loaded = new List<DialogHost>();
        private TaskCompletionSource<object> _result;

        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));
        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost));
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            Loaded += (s, e) => { lock (_loaded) _loaded.Add(this); };
            Unloaded += (s, e) => { lock (_loaded) _loaded.Remove(this); };
            // only an open host takes the command, so that it reaches the open host around a closed inner one
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => CloseWith(e.Parameter), (s, e) => e.CanExecute = IsOpen));
        }

        public object Identifier { get => GetValue(IdentifierProperty); set => SetValue(IdentifierProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public object DialogContent { get => GetValue(DialogContentProperty); set => SetValue(DialogContentProperty, value); }

        private static DialogHost Find(object identifier)
        {
            DialogHost[] hosts;
            lock (_loaded)
                hosts = _loaded.ToArray();
            return hosts.FirstOrDefault(host => host.Dispatcher.Invoke(() => Equals(host.Identifier, identifier)))
                ?? throw new System.InvalidOperationException("No loaded DialogHost has the Identifier " + identifier);
        }

        /// <summary>
        /// The library also has Show overloads that take opened and closing event handlers; this
        /// stub has only this one and raises no dialog events.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier)
        {
            var host = Find(dialogIdentifier);
            return host.Dispatcher.Invoke(() =>
            {
                if (host.IsOpen)
                    throw new System.InvalidOperationException("DialogHost is already open.");
                host._result = new TaskCompletionSource<object>();
                host.DialogContent = content;
                host.IsOpen = true;
                return host._result.Task;
            });
        }

        public static void Close(object dialogIdentifier) => Close(dialogIdentifier, null);

        public static void Close(object dialogIdentifier, object parameter)
        {
            var host = Find(dialogIdentifier);
            host.Dispatcher.Invoke(() => host.CloseWith(parameter));
        }

        public static bool IsDialogOpen(object dialogIdentifier)
        {
            var host = Find(dialogIdentifier);
            return host.Dispatcher.Invoke(() => host.IsOpen);
        }

        private void CloseWith(object parameter)
        {
            if (!IsOpen)
                throw new System.InvalidOperationException("DialogHost is not open.");
            IsOpen = false;
            DialogContent = null;
            _result.TrySetResult(parameter);
        }
    }

    /// <summary>
    /// Content with a drawer on its left, shown while IsLeftDrawerOpen.
    /// </summary>
    public class DrawerHost : ContentControl
    {
        /// <summary>
        /// The library's DrawerHost also has right, top and bottom drawers; this stub has only the
        /// left one.
        /// </summary>
        public static readonly DependencyProperty IsLeftDrawerOpenProperty = DependencyProperty.Register(nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost));
        public static readonly DependencyProperty LeftDrawerContentProperty = DependencyProperty.Register(nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost));

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }

        public bool IsLeftDrawerOpen { get => (bool)GetValue(IsLeftDrawerOpenProperty); set => SetValue(IsLeftDrawerOpenProperty, value); }
        public object LeftDrawerContent { get => GetValue(LeftDrawerContentProperty); set => SetValue(LeftDrawerContentProperty, value); }
    }

    /// <summary>
    /// Content on the primary colour.
    /// </summary>
    public class ColorZone : ContentControl
    {
        /// <summary>
        /// Unlike the library's ColorZone, which has a Mode property that picks its colours, this
        /// stub has no properties of its own.
        /// </summary>
        static ColorZone()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        }
    }

    /// <summary>
    /// An icon; the stand-in shows the name of its Kind.
    /// </summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind { get => (PackIconKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }
    }

    /// <summary>
    /// The icons ZenbeDex names (IconTypeToPackIconConverter).
    /// </summary>
    public enum PackIconKind
    {
        /// <summary>
        /// The library's PackIconKind has thousands of members; this stub defines only the eight
        /// kinds that ZenbeDex names, so any other kind name fails here.
        /// </summary>
        AlertCircle = 184,
        AirplaneEdit = 152,
        AirplaneRemove = 156,
        AirplanePlus = 157,
        CheckCircle = 1668,
        HelpCircle = 3706,
        Information = 3946,
        Mood = 4766
    }
}
