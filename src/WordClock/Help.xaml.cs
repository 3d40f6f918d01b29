/*
 * Shows help pages from the web site in a WebBrowser control. The page name comes from the
 * navigation query string and is appended to Config.SiteAddress. If a load fails, the browser
 * falls back to the main help page. The refresh and back buttons run script in the loaded page and
 * reload the current page if that script fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;

using System.Windows.Navigation;
using WorldClock;

namespace WordClock
{
    public partial class Help : PhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();
            // On a failed page load, shows the main help page instead, once.
            webBrowser.NavigationFailed += new NavigationFailedEventHandler(webBrowser_NavigationFailed);


        }

        void webBrowser_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // The main help page itself failed: there is nothing to fall back to.
            if (this.page == "help_main.html") return;
            this.page = "help_main.html";
            webBrowser.Navigate(new Uri(Config.SiteAddress + this.page));


        }

        string page = "help_main.html";
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // For example, Welcome navigates with ?page=help_download.html, which loads
            // SiteAddress followed by help_download.html.
            this.page = this.NavigationContext.QueryString["page"];
            // With no network, no navigation is tried and the browser stays empty.
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                MessageBox.Show("请将您的手机连接到互联网!", string.Empty, MessageBoxButton.OK);
                return;
            }

            webBrowser.Navigate(new Uri(Config.SiteAddress + this.page));

        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {

            try
            {
                // Reloads through the page's own history; if the script call fails, the current
                // page address is loaded again instead.
                webBrowser.InvokeScript("eval", "history.go()");
            }
            catch
            {

                webBrowser.Navigate(new Uri(Config.SiteAddress + this.page));
            }
    
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Goes one step back inside the browser's history, not back through the app's
                // pages. After a failed load, page holds the main page name, so the fallback goes
                // there.
                webBrowser.InvokeScript("eval", "history.go(-1)");
            }
            catch
            {

                webBrowser.Navigate(new Uri(Config.SiteAddress + this.page));
            }
        
        }


     

    }
}
