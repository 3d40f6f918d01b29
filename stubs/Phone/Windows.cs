// Stand-in for the phone's System.Windows: the application, elements, message box and the XAML loading.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public UIElement RootVisual { get; set; }

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            // For "/WordClock;component/MainPage.xaml" the resource looked up is "MainPage.xaml"
            // in the component's own assembly. The name before ";component" is ignored here,
            // unlike on the phone, where it selects the assembly.
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(path.Substring(path.IndexOf("component/") + 10)))
            {
                Xaml.Apply(component, XDocument.Load(stream).Root, component);
            }
        }

        internal bool OnUnhandledException(Exception exception)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(exception);
            this.UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            this.ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; }

        public bool Handled { get; set; }
    }

    // Builds an element tree from XAML by reflection: elements to types, attributes to properties or
    // to the component's handlers, children to content, x:Name to the component's names.
    static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static void Apply(object target, XElement element, object component)
        {
            Type type = target.GetType();
            foreach (XAttribute a in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name == X + "Name" && component is FrameworkElement owner)
                {
                    owner.Names[a.Value] = target;
                }
                if (a.Name.Namespace == X)
                {
                    continue;
                }
                var e = type.GetEvent(a.Name.LocalName);
                var p = type.GetProperty(a.Name.LocalName);
                if (e != null)
                {
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, a.Value));
                }
                else
                {
                    // Attribute text goes only through Enum.Parse or Convert.ChangeType, so markup
                    // extensions such as {Binding} or {StaticResource} and XAML's type converters
                    // are not applied as they are on the phone.
                    p.SetValue(target, p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, a.Value) : Convert.ChangeType(a.Value, p.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    foreach (XElement value in child.Elements())
                    {
                        Add(target, name.Substring(name.IndexOf('.') + 1), Build(value, component));
                    }
                }
                else
                {
                    // The content property is the first of these four that the type has, not the
                    // one named by a ContentProperty attribute as in XAML.
                    Add(target, new[] { "Children", "Items", "Buttons", "Content" }.First(n => type.GetProperty(n) != null), Build(child, component));
                }
            }
        }

        static object Build(XElement element, object component)
        {
            string ns = element.Name.NamespaceName;
            Type type = ns.StartsWith("clr-namespace:")
                ? Type.GetType(ns.Substring(14).Replace(";assembly=", "." + element.Name.LocalName + ", "), true)
                : typeof(Xaml).Assembly.GetType("System.Windows.Controls." + element.Name.LocalName, true);
            object target = Activator.CreateInstance(type);
            Apply(target, element, component);
            return target;
        }

        static void Add(object target, string property, object value)
        {
            var p = target.GetType().GetProperty(property);
            if (p.GetValue(target) is IList list)
            {
                list.Add(value);
            }
            else
            {
                p.SetValue(target, value);
            }
        }
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }

        public Size RenderSize { get; set; }

        public event EventHandler<Input.GestureEventArgs> Tap;

        internal void OnTap()
        {
            this.Tap?.Invoke(this, new Input.GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        /// <summary>
        /// Names are kept only on the component given to LoadComponent, so FindName on any other
        /// element gives null here, while the phone's FindName searches the element's name scope.
        /// </summary>
        public object FindName(string name)
        {
            return this.Names.TryGetValue(name, out object element) ? element : null;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public struct Size
    {
        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            this.TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; }
    }

    public class TextDecorationCollection
    {
        public override string ToString()
        {
            return "Underline";
        }
    }

    public static class TextDecorations
    {
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection();
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    // Prints the message; with OK and Cancel the person's answer is the next input line.
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[MessageBox] " + caption + " " + messageBoxText + (button == MessageBoxButton.OKCancel ? " (ok/cancel)" : string.Empty));
            if (button == MessageBoxButton.OK)
            {
                return MessageBoxResult.OK;
            }
            return Console.ReadLine()?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
