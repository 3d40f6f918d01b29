/*
 * Page that offers to download the time zone data. The constructor hooks TimeZoneInfoRetrieved to
 * this page; OK starts the download and opens a busy window. The callback closes that window and
 * returns to the previous page whether the download succeeded or failed.
 */
using System;

using System.Windows;
using Microsoft.Phone.Controls;
using System.Xml.Serialization;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using Telerik.Windows.Controls;
using System.Windows.Controls;

namespace WordClock
{
    public partial class Welcome : PhoneApplicationPage
    {      
        /// <summary>
        /// Sets the static TimeZones.TimeZoneInfoRetrieved field to this page's handler, replacing
        /// the one of any earlier page.
        /// </summary>
        public Welcome()
        {
            InitializeComponent();
            TimeZones.TimeZoneInfoRetrieved = new TimeZones.TimeZoneInfoRetrievedHandler(TimeZoneInfoRetrieved);
        }

        /// <summary>
        /// success is not checked here; on failure the download code has already shown a message.
        /// </summary>
        void TimeZoneInfoRetrieved(bool success)
        {
            busyindicator.IsRunning = false;
            window.IsOpen = false;
            this.NavigationService.GoBack();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // False only when there is no network; the message was already shown and no window
            // opens.
            if (TimeZones.DownloadTimezonesAndRules() == false) return;

            
            RadFadeAnimation openAnimation = new RadFadeAnimation();
            // HoldEnd keeps the fade at its final state. The close animation is the same
            // one-second fade run in reverse.
            openAnimation.FillBehavior = AnimationFillBehavior.HoldEnd;
            openAnimation.Duration = new Duration(new TimeSpan(0, 0, 1));

            RadAnimation closeAnimation = openAnimation.CreateOpposite();


            this.window.OpenAnimation = openAnimation;
            this.window.CloseAnimation = closeAnimation;

             
            // Sizes the popup window to cover the page layout.
            this.window.WindowSize = LayoutRoot.RenderSize;

            

           
            busyindicator.IsRunning = true;        
            window.IsOpen = true;


        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Help.xaml?page=help_download.html", UriKind.Relative));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }
    }
}
