// Stand-in for Microsoft.Phone: the frame and its back stack, pages, browser, app bar, lifetime events and mail task.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    // "/X.xaml?k=v" creates the x:Class of the app's X.xaml resource; pages left stay on the back stack.
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<(PhoneApplicationPage Page, Uri Uri)> backStack = new Stack<(PhoneApplicationPage, Uri)>();
        readonly Queue<Action> pending = new Queue<Action>();
        bool navigating;

        public PhoneApplicationFrame()
        {
            this.NavigationService = new NavigationService(this);
        }

        public NavigationService NavigationService { get; }

        public Uri CurrentSource { get; private set; }

        public bool CanGoBack => this.backStack.Count > 0;

        public event EventHandler<NavigationEventArgs> Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// The phone navigates asynchronously; here the page is built and shown before Navigate
        /// returns, unless another navigation is running, and true is returned even when no page is
        /// found.
        /// </summary>
        public bool Navigate(Uri source)
        {
            this.Go(() =>
            {
                string[] parts = source.OriginalString.Split('?');
                var assembly = Application.Current.GetType().Assembly;
                using (var stream = assembly.GetManifestResourceStream(parts[0].TrimStart('/')))
                {
                    if (stream == null)
                    {
                        var failed = new NavigationFailedEventArgs(source, new InvalidOperationException("No page " + source));
                        this.NavigationFailed?.Invoke(this, failed);
                        if (!failed.Handled) throw failed.Exception;
                        return;
                    }
                    var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(XDocument.Load(stream).Root.Attribute(Xaml.X + "Class").Value));
                    foreach (string pair in parts.Skip(1).SelectMany(q => q.Split('&')))
                    {
                        page.NavigationContext.QueryString[pair.Split('=')[0]] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1));
                    }
                    if (this.Content != null)
                    {
                        this.backStack.Push(((PhoneApplicationPage)this.Content, this.CurrentSource));
                    }
                    this.Show(page, source);
                }
            });
            return true;
        }

        public void GoBack()
        {
            this.Go(() =>
            {
                var previous = this.backStack.Pop();
                this.Show(previous.Page, previous.Uri);
            });
        }

        void Show(PhoneApplicationPage page, Uri source)
        {
            var e = new NavigationEventArgs(source);
            (this.Content as PhoneApplicationPage)?.OnNavigatedFrom(e);
            this.Content = page;
            this.CurrentSource = source;
            page.NavigationService = this.NavigationService;
            this.Navigated?.Invoke(this, e);
            page.OnNavigatedTo(e);
        }

        // A navigation asked for during another runs after it, as on the phone.
        void Go(Action navigation)
        {
            if (this.navigating)
            {
                this.pending.Enqueue(navigation);
                return;
            }
            this.navigating = true;
            try
            {
                navigation();
            }
            finally
            {
                this.navigating = false;
            }
            if (this.pending.Count > 0)
            {
                this.Go(this.pending.Dequeue());
            }
        }
    }

    public class PhoneApplicationPage : ContentControl
    {
        public ApplicationBar ApplicationBar { get; set; }

        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; } = new NavigationContext();

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }
    }

    // No browser is rebuilt: Navigate fetches the page and keeps its address and title; there is no script engine.
    public class WebBrowser : FrameworkElement
    {
        public Uri Source { get; private set; }

        public string Title { get; private set; }

        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// The phone's browser also raises Navigating, Navigated and LoadCompleted. This one raises
        /// only NavigationFailed, and only for an HTTP error; otherwise it sets Source and Title
        /// once the download ends.
        /// </summary>
        public async void Navigate(Uri uri)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string html = await client.GetStringAsync(uri);
                    this.Source = uri;
                    this.Title = Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value;
                }
            }
            catch (HttpRequestException e)
            {
                this.NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(uri, e));
            }
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            throw new NotSupportedException("No script engine.");
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<ApplicationBarIconButton>();

        public ApplicationBarMode Mode { get; set; }

        public bool IsVisible { get; set; } = true;
    }

    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }

        public event EventHandler Click;

        internal void OnClick()
        {
            this.Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// No method here raises Activated or Deactivated, so the app is never deactivated or
        /// resumed, as it would be on the phone when the person leaves it and comes back.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void OnLaunching()
        {
            this.Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void OnClosing()
        {
            this.Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Phone.Tasks
{
    // The mail composer is the phone's own program: Show prints the mail it would open.
    public class EmailComposeTask
    {
        public string To { get; set; }

        public void Show()
        {
            Console.WriteLine("[Mail] to " + this.To);
        }
    }
}

namespace System.IO.IsolatedStorage
{
    // Stand-in for the phone's settings: int and string values in a file of the app's isolated store.
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        public object this[string key]
        {
            get => this.values[key];
            set => this.values[key] = value;
        }

        public bool Contains(string key)
        {
            return this.values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            this.values.Add(key, value);
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
            {
                // A value that is not an int is written as its text and read back as a string, so
                // a bool or a double comes back as a string, while the phone's settings keep each
                // value's type.
                new XElement("settings", this.values.Select(p => new XElement(p.Value is int ? "int" : "string", new XAttribute("key", p.Key), p.Value))).Save(stream);
            }
        }

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    using (var stream = store.OpenFile(FileName, FileMode.Open))
                    {
                        foreach (XElement e in XElement.Load(stream).Elements())
                        {
                            settings.values[(string)e.Attribute("key")] = e.Name == "int" ? (object)(int)e : e.Value;
                        }
                    }
                }
            }
            return settings;
        }
    }
}

// Namespaces the pages import and use nothing from.
namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Documents
{
    public class Run
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
    }
}
