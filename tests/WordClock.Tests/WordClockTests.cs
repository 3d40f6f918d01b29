// Tests of WordClock's pages and logic: the app as the shell starts and drives it, with the server stand-in run in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Extensions.Hosting;
using Microsoft.Phone.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GaugeView;
using WorldClock;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WordClock.Tests
{
    public class WordClockTests
    {
        /// <summary>
        /// Started once for the whole class and shared by every test. Port 0 lets the OS pick a
        /// free port, so the address has to be read back from the running server.
        /// </summary>
        static readonly string Site = StartServer();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test searches only the console text
        /// written during its own run.
        /// </summary>
        readonly StringWriter output = new StringWriter();

        public WordClockTests()
        {
            // Console output is global, which is why the assembly attribute turns off parallel
            // tests; otherwise messages from two tests would mix in one writer.
            Console.SetOut(this.output);
            // Requests from HttpClient instances that use the default proxy go through the
            // in-process server, so the app's downloads reach it and not the real site.
            HttpClient.DefaultProxy = new WebProxy(Site);
        }

        static PhoneApplicationFrame Frame => (PhoneApplicationFrame)Application.Current.RootVisual;

        // A first run: the tests' isolated store starts empty.
        [ModuleInitializer]
        internal static void ClearStore()
        {
            // A module initializer runs when the module loads, before any test. Remove deletes the
            // whole store, settings included.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
        }

        static string StartServer()
        {
            var server = Server.Program.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.Start();
            return server.Urls.First();
        }

        static T Named<T>(string name)
        {
            // Looks the name up in the page now in the frame, so after each navigation lookups
            // reach the new page. A missing name gives null for a reference type T.
            return (T)((FrameworkElement)Frame.Content).FindName(name);
        }

        static void RunUntil(Func<bool> done)
        {
            // Polls for at most 20 seconds and returns quietly on timeout, leaving the next
            // assertion to fail. Each pass lets the dispatcher run for up to 50 ms.
            for (DateTime end = DateTime.UtcNow.AddSeconds(20); !done() && DateTime.UtcNow < end;)
            {
                Dispatcher.Run(TimeSpan.FromMilliseconds(50));
            }
        }

        static void ClearData()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Only files whose names start with Data are deleted, so the app starts as if
                // nothing had been downloaded while other stored files are kept.
                foreach (string file in store.GetFileNames("Data*"))
                {
                    store.DeleteFile(file);
                }
            }
        }

        static void StartWithDownload()
        {
            ClearData();
            Shell.Program.Start();
            Shell.Program.Execute("tap OKButton");
            // Tapping OK on the Welcome page starts the download. The wait ends once the frame
            // shows MainPage.
            RunUntil(() => Frame.Content is MainPage);
        }

        // Each clock's title and time against the local time of its zone in this machine's zone database.
        static void AssertClocks()
        {
            // Lets pending UI updates run before the labels are read.
            Dispatcher.Run(TimeSpan.FromMilliseconds(100));
            var system = TimeZoneInfo.GetSystemTimeZones();
            var clocks = new[] { ("titlelabel", "timelabel", Config.TimeZone1, Config.Title1), ("titlelabel2", "timelabel2", Config.TimeZone2, Config.Title2), ("titlelabel3", "timelabel3", Config.TimeZone3, Config.Title3) };
            foreach (var (title, time, zone, text) in clocks)
            {
                Assert.Equal(text, Named<TextBlock>(title).Text);
                // zone.Id serves as an index into this machine's zone list. Both the current time
                // and the time one second ago are accepted, so a minute that turns between the
                // app's render and this check still passes: a label showing 9:59 AM read at
                // 10:00:00.3 matches the value for one second earlier.
                var now = new[] { 1, 0 }.Select(s => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow.AddSeconds(-s), system[zone.Id]).ToString("h:mm tt"));
                Assert.Contains(Named<TextBlock>(time).Text, now);
            }
        }

        [Fact]
        public void FirstStartGoesToWelcomeAndCancelShowsTheEmptyClock()
        {
            ClearData();
            Shell.Program.Start();
            // With no Data files, the first page is expected to be Welcome.
            Assert.IsType<Welcome>(Frame.Content);

            Shell.Program.Execute("tap CancelButton");
            Assert.IsType<MainPage>(Frame.Content);
            // A collapsed range means no clock face is drawn without zone data.
            Assert.Equal(Visibility.Collapsed, Named<RadialGaugeRange>("radialRange1").Visibility);
        }

        [Fact]
        public void AnErrorInUiWorkShowsTheMessageAndTheLoopGoesOn()
        {
            new App();
            bool ranAfter = false;
            // The first posted item throws. The test expects the app to catch the exception, write
            // its message and still run the second item.
            SynchronizationContext.Current.Post(state => throw new InvalidOperationException(), null);
            SynchronizationContext.Current.Post(state => ranAfter = true, null);
            Dispatcher.Run(TimeSpan.Zero);
            Assert.Contains("出错!", this.output.ToString());
            Assert.True(ranAfter);
        }

        [Fact]
        public void DownloadThroughWelcomeShowsTheThreeClocksAndTheNextStartUsesTheStoredData()
        {
            StartWithDownload();
            Assert.IsType<MainPage>(Frame.Content);
            Assert.Equal(Visibility.Visible, Named<RadialGaugeRange>("radialRange1").Visibility);
            AssertClocks();

            // The next start: no lists in memory and no server to reach.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            // Only the rules are dropped here. With downloads failing, the clocks can only come
            // from the stored Data files.
            TimeZones.LstRules = null;
            Shell.Program.Start();
            Assert.IsType<MainPage>(Frame.Content);
            AssertClocks();
        }

        [Fact]
        public void AFailedDownloadShowsTheMessageOnceAndGoesBackOnce()
        {
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            ClearData();
            Shell.Program.Start();
            Shell.Program.Execute("tap OKButton");
            RunUntil(() => Frame.Content is MainPage);
            // Waits a further 500 ms after MainPage appears, so a repeated message or a second
            // back navigation would show up before the count.
            Dispatcher.Run(TimeSpan.FromMilliseconds(500));
            // Exactly one match: the failure is reported once.
            Assert.Single(Regex.Matches(this.output.ToString(), "下载区数据库失败"));
            Assert.DoesNotContain("出错!", this.output.ToString());
            Assert.IsType<MainPage>(Frame.Content);
        }

        [Theory]
        [InlineData(-2, 2, 60)]
        [InlineData(2, 4, 0)]
        [InlineData(-2, -4, 60)]
        [InlineData(4, -4, 0)]
        public void DaylightSavingAppliesInItsPeriodWithinAYearOrOverTheNewYear(int startHours, int endHours, int delta)
        {
            DateTime now = DateTime.Now;
            Func<int, string> at = hours =>
            {
                DateTime t = now.AddHours(hours);
                // Builds a transition string for the moment hours from now. The week is (day - 1)
                // / 7 + 1, so day 15 gives W:03. Cases: -2 to 2 contains now; 2 to 4 has not
                // begun; -2 to -4 ends before it starts, so the period runs over the new year and
                // contains now; 4 to -4 wraps the same way, with now in the gap.
                return $"M:{t.Month:00} W:{(t.Day - 1) / 7 + 1:00} DOW:{t.DayOfWeek.ToString().ToUpper()} T:{t.Hour:00}:00:00";
            };
            TimeZones.LstRules = new List<TimeZones.WorldClockDayLightSavingRule>
            {
                new TimeZones.WorldClockDayLightSavingRule { Id = 7, DateStart = new DateTime(now.Year, 1, 1), DateEnd = new DateTime(now.Year, 12, 31), TransitionStart = at(startHours), TransitionEnd = at(endHours), Delta = 60 }
            };
            // The zone's Id matches the rule's Id 7, and DayLightSaving must be true for the rule
            // to count.
            Assert.Equal(delta, TimeZones.DayLightSavingDelta(new TimeZones.WorldClockTimeZoneInfo { Id = 7, DayLightSaving = true }));
            TimeZones.LstRules = null;
        }

        [Fact]
        public void AZoneWithoutDaylightSavingOrWithoutRulesGetsNoDelta()
        {
            TimeZones.LstRules = new List<TimeZones.WorldClockDayLightSavingRule>();
            // Without daylight saving, no rule is looked up and no message is written.
            Assert.Equal(0, TimeZones.DayLightSavingDelta(new TimeZones.WorldClockTimeZoneInfo { Id = 8, DayLightSaving = false }));
            Assert.DoesNotContain("无效的夏令数据!", this.output.ToString());
            // With daylight saving but no rule for Id 8, the delta is 0 and the invalid-data
            // message is written.
            Assert.Equal(0, TimeZones.DayLightSavingDelta(new TimeZones.WorldClockTimeZoneInfo { Id = 8, DayLightSaving = true }));
            Assert.Contains("无效的夏令数据!", this.output.ToString());
            TimeZones.LstRules = null;
        }

        [Fact]
        public void AFifthWeekRuleIsTheLastSuchWeekdayOfTheMonth()
        {
            // The method is private, so reflection reaches it.
            var transition = typeof(TimeZones).GetMethod("GetTransitionDate", BindingFlags.NonPublic | BindingFlags.Static);
            // March 1 minus one day is the last day of February in leap and other years alike.
            // Stepping back from it finds that month's last Sunday.
            DateTime last = new DateTime(DateTime.Today.Year, 3, 1).AddDays(-1);
            while (last.DayOfWeek != DayOfWeek.Sunday) last = last.AddDays(-1);
            // W:05 must give the last Sunday even in a February with only four Sundays; T:02 gives
            // hour 2.
            var date = (DateTime)transition.Invoke(null, new object[] { "M:02 W:05 DOW:SUNDAY T:02:00:00" });
            Assert.Equal((last, 2), (date.Date, date.Hour));
        }

        [Fact]
        public void SettingsStoreTheChosenZonesAndTitlesOnBackWithOkOnly()
        {
            // Config's defaults, before anything is stored: the device's offset and name, else its default index capped to the list.
            TimeZoneInfo device = TimeZoneInfo.Local;
            var other = new TimeZones.WorldClockTimeZoneInfo { Id = 1, Offset = (int)device.BaseUtcOffset.TotalMinutes + 60 };
            var sameOffset = new TimeZones.WorldClockTimeZoneInfo { Id = 2, Offset = (int)device.BaseUtcOffset.TotalMinutes };
            var same = new TimeZones.WorldClockTimeZoneInfo { Id = 3, Offset = sameOffset.Offset, DisplayName = device.DisplayName };
            TimeZones.LstTimeZones = new List<TimeZones.WorldClockTimeZoneInfo> { other, sameOffset, same };
            Assert.Same(same, Config.TimeZone1);
            Assert.Same(same, Config.TimeZone2);
            TimeZones.LstTimeZones.Remove(same);
            // With the exact match removed, the zone with the same offset wins. With that gone
            // too, only the other zone is left.
            Assert.Same(sameOffset, Config.TimeZone1);
            TimeZones.LstTimeZones.Remove(sameOffset);
            Assert.Same(other, Config.TimeZone1);

            // Saved with no data yet, the placeholder zone's Id -1 gives way to the default once the data is there.
            TimeZones.LstTimeZones = null;
            ClearData();
            Shell.Program.Start();
            Shell.Program.Execute("tap CancelButton");
            Shell.Program.Execute("tap 设置");
            // On back, the settings page asks for confirmation, and the shell reads the answer
            // from the console.
            Console.SetIn(new StringReader("ok"));
            Shell.Program.Execute("back");

            // The clocks pass after the download, so the settings saved with no data do not stick.
            StartWithDownload();
            AssertClocks();
            Shell.Program.Execute("tap 设置");
            Assert.Same(Config.TimeZone2, Named<RadJumpList>("LstTime3").SelectedItem);
            // Picking Sydney is expected to fill the third title box with the zone's name.
            Shell.Program.Execute("select LstTime3 Sydney");
            Assert.Equal("Sydney", Named<TextBox>("tbTitle3").Text);
            Shell.Program.Execute("type tbTitle1 北京");
            Console.SetIn(new StringReader("ok"));
            Shell.Program.Execute("back");
            // The choice made in LstTime3 is expected to be stored as Config.TimeZone2.
            Assert.Equal("Sydney", Config.TimeZone2.ShortName);
            AssertClocks();
            Assert.Equal("北京", Named<TextBlock>("titlelabel").Text);

            Shell.Program.Execute("tap 设置");
            Shell.Program.Execute("type tbTitle1 东京");
            // Answering cancel discards the typed title, so the label keeps the one saved before.
            Console.SetIn(new StringReader("cancel"));
            Shell.Program.Execute("back");
            Assert.Equal("北京", Named<TextBlock>("titlelabel").Text);
        }

        [Fact]
        public void RefreshOnTheSettingsPageWorksAfterWelcomesDownloadAndOnASecondVisit()
        {
            StartWithDownload();
            for (int visit = 0; visit < 2; visit++)
            {
                Shell.Program.Execute("tap 设置");
                var page = (MySettings)Frame.Content;
                Shell.Program.Execute("tap 刷新");
                // While the download runs, the window is open and the application bar is hidden.
                Assert.True(Named<RadWindow>("window").IsOpen);
                Assert.False(page.ApplicationBar.IsVisible);
                RunUntil(() => !Named<RadWindow>("window").IsOpen);
                Assert.Same(page, Frame.Content);
                Assert.True(page.ApplicationBar.IsVisible);
                // Same instance: the list is bound again to the newly downloaded zones, not left
                // on the old ones.
                Assert.Same(TimeZones.LstTimeZones, Named<RadJumpList>("LstTime1").ItemsSource);
                Console.SetIn(new StringReader("cancel"));
                Shell.Program.Execute("back");
            }

            // A failed refresh keeps the stored data for the next start.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            Shell.Program.Execute("tap 设置");
            Shell.Program.Execute("tap 刷新");
            RunUntil(() => !Named<RadWindow>("window").IsOpen);
            // The proxy still leads nowhere. After the failed refresh, the clocks on the next
            // start can only come from the stored files.
            TimeZones.LstTimeZones = null;
            TimeZones.LstRules = null;
            Shell.Program.Start();
            AssertClocks();
        }

        [Fact]
        public void HelpShowsThePageItIsOpenedWithAndTheMainHelpWhenThatIsMissing()
        {
            ClearData();
            Shell.Program.Start();
            Shell.Program.Execute("tap InfoButton");
            // The Info button on Welcome is expected to open help on the download page. Source is
            // set once the page has loaded.
            RunUntil(() => Named<WebBrowser>("webBrowser").Source != null);
            Assert.Equal(Config.SiteAddress + "help_download.html", Named<WebBrowser>("webBrowser").Source.ToString());
            Assert.Equal("时区数据库下载", Named<WebBrowser>("webBrowser").Title);

            // An unknown page name falls back to the main help page.
            Frame.Navigate(new Uri("/Help.xaml?page=missing.html", UriKind.Relative));
            RunUntil(() => Named<WebBrowser>("webBrowser").Source != null);
            Assert.Equal(Config.SiteAddress + "help_main.html", Named<WebBrowser>("webBrowser").Source.ToString());

            // With the site out of reach, the main help page fails once and is not tried again.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            int failures = 0;
            Named<WebBrowser>("webBrowser").NavigationFailed += (sender, e) => failures++;
            Shell.Program.Execute("tap 刷新");
            Dispatcher.Run(TimeSpan.FromMilliseconds(500));
            // One failure only: the fallback to the main page is not retried in a loop.
            Assert.Equal(1, failures);
        }

        [Fact]
        public void AboutsUnderlinedAddressComposesAMailWhenTapped()
        {
            ClearData();
            Shell.Program.Start();
            Shell.Program.Execute("tap CancelButton");
            Shell.Program.Execute("tap 关于");
            Assert.Equal(TextDecorations.Underline, Named<TextBlock>("tbmail").TextDecorations);
            Shell.Program.Execute("tap tbmail");
            // The mail composer shows up only as this console line, so the address is checked
            // there.
            Assert.Contains("[Mail] to contact@timeapp.example", this.output.ToString());
        }
    }
}
