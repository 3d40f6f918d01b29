/*
 * Lets the user pick three time zones and titles, and optionally download a fresh time zone
 * database. InitControls binds the three pickers to the shared TimeZones list, groups them by UTC
 * offset and loads the current choices from Config. Picking a zone copies its short name into the
 * matching title box. Pressing Back offers to store all choices in Config. A download shows a busy
 * window, and the TimeZoneInfoRetrieved callback closes it and rebuilds the pickers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Telerik.Windows.Controls;
using WorldClock;

namespace WordClock
{
    public partial class MySettings : PhoneApplicationPage
    {
        /// <summary>
        /// While false, the SelectionChanged handlers do nothing, so preselecting the stored zones
        /// does not overwrite the stored titles with short names.
        /// </summary>
        private Boolean initialized = false;

        public MySettings()
        {
            InitializeComponent();
            InitControls();
            initialized = true;
        }

        private void InitControls()
        {
            // Clearing ItemsSource first makes the picker rebind even when the same list instance
            // is assigned again after a download.
            LstTime1.ItemsSource = null;
            LstTime1.ItemsSource = TimeZones.LstTimeZones;
            LstTime1.GroupDescriptors.Clear();
            // Items are grouped by their UTC text, so zones with the same offset appear under one
            // header.
            LstTime1.GroupDescriptors.Add(new Telerik.Windows.Data.GenericGroupDescriptor<TimeZones.WorldClockTimeZoneInfo, string>(u => u.UTC));
            LstTime1.SelectionChanged += LstTime1_SelectionChanged;
            LstTime2.ItemsSource = null;
            LstTime2.ItemsSource = TimeZones.LstTimeZones;
            LstTime2.SelectionChanged += LstTime2_SelectionChanged;
            LstTime2.GroupDescriptors.Clear();
            LstTime2.GroupDescriptors.Add(new Telerik.Windows.Data.GenericGroupDescriptor<TimeZones.WorldClockTimeZoneInfo, string>(u => u.UTC));
            LstTime3.ItemsSource = null;
            LstTime3.ItemsSource = TimeZones.LstTimeZones;
            LstTime3.SelectionChanged += LstTime3_SelectionChanged;
            LstTime3.GroupDescriptors.Clear();
            LstTime3.GroupDescriptors.Add(new Telerik.Windows.Data.GenericGroupDescriptor<TimeZones.WorldClockTimeZoneInfo, string>(u => u.UTC));
            // LstTime3 and tbTitle3 hold Config's second zone and title, and LstTime2 and tbTitle2
            // hold the third; OnBackKeyPress stores them with the same mapping.
            LstTime1.SelectedItem = Config.TimeZone1;
            LstTime3.SelectedItem = Config.TimeZone2;
            LstTime2.SelectedItem = Config.TimeZone3;
            tbTitle1.Text = Config.Title1;
            tbTitle3.Text = Config.Title2;
            tbTitle2.Text = Config.Title3;
        }


        /// <summary>
        /// Only runs after initialization, so only user picks replace the title.
        /// </summary>
        void LstTime3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized)
                tbTitle3.Text = ((TimeZones.WorldClockTimeZoneInfo)LstTime3.SelectedValue).ShortName;
        }

        void LstTime2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized)
                tbTitle2.Text = ((TimeZones.WorldClockTimeZoneInfo)LstTime2.SelectedValue).ShortName;
        }

        void LstTime1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized)
                tbTitle1.Text = ((TimeZones.WorldClockTimeZoneInfo)LstTime1.SelectedValue).ShortName;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Settings are stored only when the user answers OK; Cancel discards the changes.
            if (MessageBox.Show("你想保存更改?", "世界时钟", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    // Settings are written one at a time. If a picker has no selection, the cast
                    // value is null and reading Id throws, which leaves any earlier settings
                    // already stored.
                    Config.StoreSetting<int>("TimeZone1", ((TimeZones.WorldClockTimeZoneInfo)LstTime1.SelectedValue).Id);
                    Config.StoreSetting<string>("Title1", tbTitle1.Text);
                    Config.StoreSetting<int>("TimeZone3", ((TimeZones.WorldClockTimeZoneInfo)LstTime2.SelectedValue).Id);
                    Config.StoreSetting<string>("Title3", tbTitle2.Text);
                    Config.StoreSetting<int>("TimeZone2", ((TimeZones.WorldClockTimeZoneInfo)LstTime3.SelectedValue).Id);
                    Config.StoreSetting<string>("Title2", tbTitle3.Text);
                }
                catch
                {
                    // Any failure while storing ends here; the message asks the user to update the
                    // time zone database.
                    MessageBox.Show("无法保存设置，请更新您的时区数据库！ ");
                }
            }
            // The event is never cancelled, so the page closes whether or not the save succeeded.
            base.OnBackKeyPress(e);
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // A one-second fade that stops when finished; its opposite is used to close the
            // window.
            var animation = new RadFadeAnimation()
            {
                FillBehavior = AnimationFillBehavior.Stop,
                Duration=new Duration(new TimeSpan(0,0,1))
            };
            var animationClose = animation.CreateOpposite();

            window.OpenAnimation = animation;
            window.CloseAnimation = animationClose;
            window.WindowSize = LayoutRoot.RenderSize;
            
            // This page's handler replaces an earlier page's, so the completion reaches the open page.
            TimeZones.TimeZoneInfoRetrieved = new TimeZones.TimeZoneInfoRetrievedHandler(TimeZoneInfoRetrieved);

            // The busy window opens only when the download actually starts (true); otherwise the
            // page is left unchanged.
            if(TimeZones.DownloadTimezonesAndRules())
            {
                busyindicator.IsRunning = true;
                ApplicationBar.IsVisible = false;
                window.IsOpen = true;
            }
        }

        /// <summary>
        /// Completion callback for the download; the UI is restored whether or not the download
        /// succeeded.
        /// </summary>
        private void TimeZoneInfoRetrieved(Boolean success)
        {
            busyindicator.IsRunning = false;
            window.IsOpen = false;
            ApplicationBar.IsVisible = true;
            if (success)
            {
                // Handlers are suppressed while the pickers are rebuilt, so the titles keep their
                // stored values.
                initialized = false;
                InitControls();
                initialized = true;
            }
        }

        private void ApplicationBarIconButton_Click_1(object sender, System.EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Help.xaml?page=help_main.html", UriKind.Relative));
        }
    }
}
