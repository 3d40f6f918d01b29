// Stand-in for the phone's controls, navigation types and UI thread (a queue of work and the running timers).
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public IList Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void OnClick()
        {
            this.Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }

        public TextDecorationCollection TextDecorations { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    public class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return this.frame.Navigate(source);
        }

        public void GoBack()
        {
            this.frame.GoBack();
        }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            this.Uri = uri;
        }

        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            this.Uri = uri;
            this.Exception = exception;
        }

        public Uri Uri { get; }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}

namespace System.Windows.Threading
{
    // The UI loop: work posted from any thread and the timers' ticks run on the thread that calls Run.
    public static class Dispatcher
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        internal static readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        /// <summary>
        /// Unlike the phone's Dispatcher, an object reached through BeginInvoke whose loop runs by
        /// itself, this static one only queues work, which runs only while Dispatcher.Run is being
        /// called.
        /// </summary>
        internal static void Post(Action work)
        {
            queue.Add(work);
        }

        // Runs the work and timers that are due for the given time; with TimeSpan.Zero, what is ready now.
        public static void Run(TimeSpan time)
        {
            DateTime end = DateTime.UtcNow + time;
            while (true)
            {
                foreach (DispatcherTimer timer in Timers.Where(t => t.IsEnabled && t.Due <= DateTime.UtcNow).ToList())
                {
                    timer.Due = DateTime.UtcNow + timer.Interval;
                    Do(timer.OnTick);
                }
                for (int n = queue.Count; n > 0 && queue.TryTake(out Action work); n--)
                {
                    Do(work);
                }
                TimeSpan wait = Timers.Where(t => t.IsEnabled).Select(t => t.Due).Append(end).Min() - DateTime.UtcNow;
                if (DateTime.UtcNow >= end)
                {
                    return;
                }
                if (queue.TryTake(out Action next, wait > TimeSpan.Zero ? wait : TimeSpan.Zero))
                {
                    Do(next);
                }
            }
        }

        // An error in UI work goes to Application.UnhandledException; if not handled, the program ends with it.
        static void Do(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e) when (Application.Current.OnUnhandledException(e))
            {
            }
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            Dispatcher.Post(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        /// <summary>
        /// The phone's DispatcherTimer also has Stop; this one has none, so a started timer stays
        /// enabled and in Timers, and calling Start again only moves its Due time.
        /// </summary>
        public void Start()
        {
            this.Due = DateTime.UtcNow + this.Interval;
            this.IsEnabled = true;
            if (!Dispatcher.Timers.Contains(this))
            {
                Dispatcher.Timers.Add(this);
            }
        }

        internal void OnTick()
        {
            this.Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
