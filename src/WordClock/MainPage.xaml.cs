/*
 * Shows three time zones on one Telerik radial gauge and keeps the hands running off UTC.
 * OnNavigatedTo either redirects once to the welcome page when no time zone data exists, or calls
 * SetTime. SetTime reads the three zones and titles from Config, converts them to hour offsets and
 * rotates the two inner rings against the reference ring. It then starts a 60 ms DispatcherTimer,
 * whose Tick handler moves the second, minute and hour hands and writes the three clock labels.
 * The offsets and the last hand values are kept in fields shared by SetTime and the Tick handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using System.Windows.Threading;
using WordClock.Localization;
using Telerik.Windows.Controls.GaugeView;
using Telerik.Windows.Controls;
using WorldClock;

namespace WordClock
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Last values written to the hands, on the gauge's 0–12 scale; a value of 12 means the
        /// hand was just driven to the top and must snap to 0 on the next tick.
        /// </summary>
        private Double lastSec, lastMin, lastHour;
        /// <summary>
        /// Hour offsets from UTC, daylight saving included; timespan0 is the reference zone whose
        /// time drives the hands.
        /// </summary>
        private Double timespan0, timespan1, timespan2;
        private String title1, title2, title0;
        private DispatcherTimer timer;
        private Boolean welcomed;

        public MainPage()
        {
            InitializeComponent();
            timer = new DispatcherTimer();
            // A 60 ms tick keeps the second hand moving smoothly, even though the labels only
            // change once a minute.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 60);
            timer.Tick += timer_Tick;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            GC.Collect();
            if (TimeZones.CheckXmlExists())
            {
                if (!TimeZones.HasList())
                    TimeZones.FillList();
                radialRange1.Visibility = Visibility.Visible;
                radialRange2.Visibility = Visibility.Visible;
                radialRange3.Visibility = Visibility.Visible;
                SetTime();
            }
            else
            {
                // The welcome page is shown only on the first visit without data, so coming back
                // from it does not loop; later visits just hide the three rings.
                if (!welcomed)
                {
                    NavigationService.Navigate(new Uri("/Welcome.xaml", UriKind.Relative));
                    welcomed = true;
                    return;
                }
                else
                {
                    radialRange1.Visibility = Visibility.Collapsed;
                    radialRange2.Visibility = Visibility.Collapsed;
                    radialRange3.Visibility = Visibility.Collapsed;
                }
            }
            // Not reached after the welcome redirect, because that branch returns early.
            ApplicationBar.Mode = ApplicationBarMode.Minimized;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            radialRange1.Visibility = Visibility.Collapsed;
            radialRange2.Visibility = Visibility.Collapsed;
            radialRange3.Visibility = Visibility.Collapsed;
            base.OnNavigatedFrom(e);
        }

        void SetTime()
        {
            if (!timer.IsEnabled)
                timer.Start();

            // The zone offset and daylight saving delta are divided by 60, so they are taken as
            // minutes; for example, 330 + 0 gives 5.5 hours.
            timespan0 = Config.TimeZone1.Offset / 60.0 + TimeZones.DayLightSavingDelta(Config.TimeZone1) / 60.0;
            timespan1 = Config.TimeZone2.Offset / 60.0 + TimeZones.DayLightSavingDelta(Config.TimeZone2) / 60.0;
            timespan2 = Config.TimeZone3.Offset / 60.0 + TimeZones.DayLightSavingDelta(Config.TimeZone3) / 60.0;

            title0 = Config.Title1;
            title1 = Config.Title2;
            title2 = Config.Title3;

            titlelabel.Text = title0;
            titlelabel2.Text = title1;
            titlelabel3.Text = title2;
            // One hour is 30 degrees (360 / 12); the reference ring spans a full turn from 90 to
            // 450 degrees.
            radialRange3.MinAngle = 90;
            radialRange3.MaxAngle = 450;

            // The ring is turned back by the hour difference; with timespan0 = 0 and timespan1 = 8
            // it spans -150 to 210 degrees.
            radialRange1.MinAngle = 90 - (timespan1 - timespan0) * 30;
            radialRange1.MaxAngle = 450 - (timespan1 - timespan0) * 30;

            radialRange2.MinAngle = 90 - (timespan2 - timespan0) * 30;
            radialRange2.MaxAngle = 450 - (timespan2 - timespan0) * 30;

            // Position of the other zone's noon on the reference dial; a difference of -3 gives
            // 15, which is folded to 3, and a difference of 8 gives 4.
            Double noon = 12 - (timespan2 - timespan0);
            middleNoonIndicator.Value = noon > 12 ? noon - 12 : noon;

            noon = 12 - (timespan1 - timespan0);
            innerNoonIndicator.Value = noon > 12 ? noon - 12 : noon;

            if (!timer.IsEnabled)
                timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // All three clocks come from a single UtcNow reading, so they stay consistent within
            // one tick.
            DateTime UTC = DateTime.UtcNow;
            DateTime time0 = UTC.AddHours(timespan0);
            //seconds
            if (lastSec == 12)
            {
                // Animation is turned off so the jump from 12 back to 0 is instant instead of
                // sweeping backwards around the dial.
                indicatorsec.IsAnimated = false;
                indicatorsec.Value = lastSec = 0;
                indicatorsec.IsAnimated = true;
            }

            // When the new value drops below the last one (59 s gives 11.8, then 0 s gives 0), the
            // hand is first driven forward to 12. On the next tick it snaps to 0 and then moves on
            // normally.
            if (lastSec > time0.Second / 5.0)
                indicatorsec.Value = lastSec = 12;
            else
                indicatorsec.Value = lastSec = time0.Second / 5.0;

            //minutes
            if (lastMin == 12)
            {
                indicatormin.IsAnimated = false;
                indicatormin.Value = lastMin = 0;
                indicatormin.IsAnimated = true;
            }

            // Same wrap handling as the second hand, using Minute / 5 on the 0–12 scale.
            if (lastMin > time0.Minute / 5.0)
                indicatormin.Value = lastMin = 12;
            else
                indicatormin.Value = lastMin = time0.Minute / 5.0;

            //hours
            Double val = (time0.Hour > 11 ? time0.Hour - 12 : time0.Hour) + time0.Minute / 60.0;
            // The hour value folds the hour to 0–11 and adds the minute fraction, so 14:30 gives
            // 2.5; markindicator always moves together with the hour hand.
            if (lastHour == 12)
            {
                markindicator.IsAnimated = false;
                indicatorhour.IsAnimated = false;
                markindicator.Value = indicatorhour.Value = lastHour = 0;
                markindicator.IsAnimated = true;
                indicatorhour.IsAnimated = true;
            }

            if (lastHour > val)
                indicatorhour.Value = markindicator.Value = lastHour = 12;
            else
                indicatorhour.Value = markindicator.Value = lastHour = val;

            timelabel.Text = time0.ToString("h:mm tt");
            // The fractional offset is split into whole hours and minutes; 5.5 becomes 5 h 30 min,
            // and -3.5 becomes -3 h -30 min because % keeps the sign.
            DateTime time1 = UTC.Add(new TimeSpan((int)timespan1, (int)((timespan1 % 1) * 60), 0));
            timelabel2.Text = time1.ToString("h:mm tt");

            time1 = UTC.Add(new TimeSpan((int)timespan2, (int)((timespan2 % 1) * 60), 0));
            timelabel3.Text = time1.ToString("h:mm tt");
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Returning from the settings page fires OnNavigatedTo again, which calls SetTime and
            // applies the new zones and titles.
            NavigationService.Navigate(new Uri("/MySettings.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click_2(object sender, System.EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Help.xaml?page=help_main.html", UriKind.Relative));
        }
    }
}
