// Stand-in for the phone's own part: starts WordClock.App as the phone does and reads one command a line.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;

namespace Shell
{
    public static class Program
    {
        const string Commands = "commands: show | tap X | select LIST TEXT | type BOX TEXT | back | wait SECONDS";

        public static int Main()
        {
            Start();
            for (string line; (line = Console.ReadLine()) != null;)
            {
                try
                {
                    if (!Execute(line))
                    {
                        return 0;
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
                {
                    Console.WriteLine("? " + e.Message + " (" + Commands + ")");
                }
            }
            PhoneApplicationService.Current.OnClosing();
            return 0;
        }

        // What the phone does at a start: creates the app, raises Launching and shows the default page.
        public static WordClock.App Start()
        {
            var app = new WordClock.App();
            PhoneApplicationService.Current.OnLaunching();
            app.RootFrame.Navigated += (sender, e) => Console.WriteLine("-> " + e.Uri);
            // The start page is fixed here; the phone takes it from the default task in the app's
            // manifest.
            Ui(() => app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative)));
            return app;
        }

        // Runs one command; false when Back on the first page closed the app.
        public static bool Execute(string line)
        {
            var frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            var page = (PhoneApplicationPage)frame.Content;
            string[] words = line.Trim().Split(' ', 3);
            string rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "show":
                    Show(frame, page);
                    break;
                case "tap":
                    object target = page.FindName(rest)
                        ?? page.Names.Values.OfType<Button>().FirstOrDefault(b => (b.Content as string) == rest)
                        ?? (object)page.ApplicationBar?.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == rest)
                        ?? throw new ArgumentException("nothing to tap: " + rest);
                    Ui(() =>
                    {
                        if (target is Button button) button.OnClick();
                        else if (target is ApplicationBarIconButton appBarButton) appBarButton.OnClick();
                        else ((UIElement)target).OnTap();
                    });
                    break;
                case "select":
                    var list = Find<RadJumpList>(page, words[1]);
                    object item = list.ItemsSource.Cast<object>().FirstOrDefault(i => Shown(list, i).Contains(words[2])) ?? throw new ArgumentException("no item " + words[2]);
                    Ui(() => list.SelectedItem = item);
                    break;
                case "type":
                    var box = Find<TextBox>(page, words[1]);
                    Ui(() => box.Text = words.Length > 2 ? words[2] : string.Empty);
                    break;
                case "back":
                    var e = new CancelEventArgs();
                    Ui(() => page.OnBackKeyPress(e));
                    if (e.Cancel) break;
                    if (!frame.CanGoBack)
                    {
                        PhoneApplicationService.Current.OnClosing();
                        return false;
                    }
                    Ui(frame.GoBack);
                    break;
                case "wait":
                    // Timers and posted work run only during a command or a wait, not while the
                    // program waits for the next line, unlike the phone, whose UI thread runs all
                    // the time.
                    Dispatcher.Run(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    break;
                default:
                    Console.WriteLine(Commands);
                    break;
            }
            return true;
        }

        // Runs the app's part of a command as UI work, so its errors reach Application.UnhandledException.
        static void Ui(Action work)
        {
            SynchronizationContext.Current.Post(state => work(), null);
            Dispatcher.Run(TimeSpan.Zero);
        }

        static T Find<T>(PhoneApplicationPage page, string name) where T : class
        {
            return page.FindName(name) as T ?? throw new ArgumentException("no " + typeof(T).Name + " " + name);
        }

        static string Shown(RadJumpList list, object item)
        {
            return item == null ? string.Empty : list.DisplayMemberPath == null ? item.ToString() : item.GetType().GetProperty(list.DisplayMemberPath).GetValue(item) as string;
        }

        static void Show(PhoneApplicationFrame frame, PhoneApplicationPage page)
        {
            Console.WriteLine("page " + frame.CurrentSource);
            foreach (var named in page.Names)
            {
                var state = new List<string>();
                foreach (string name in new[] { "Text", "Content", "Visibility", "MinAngle", "MaxAngle", "Value", "IsOpen", "IsRunning", "SelectedItem", "Source", "Title", "TextDecorations" })
                {
                    var property = named.Value.GetType().GetProperty(name);
                    object value = property?.GetValue(named.Value);
                    if (property == null || value is UIElement || (value == null && name != "Text")) continue;
                    state.Add(name + "=" + (named.Value is RadJumpList list && name == "SelectedItem" ? Shown(list, value) : value));
                }
                Console.WriteLine("  " + named.Key + " (" + named.Value.GetType().Name + ") " + string.Join(" ", state));
            }
            if (page.ApplicationBar != null)
            {
                Console.WriteLine("  app bar" + (page.ApplicationBar.IsVisible ? " " : " (hidden) ") + string.Join(", ", page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().Select(b => b.Text)));
            }
        }
    }
}
