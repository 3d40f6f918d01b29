using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;
using System.Diagnostics;
using System.Windows.Resources;


namespace WordClock
{
    public partial class App : Application
    {
        
        public PhoneApplicationFrame RootFrame { get; private set; }
        
        public App()
        {                  
            // Registered first, so errors during initialization are also caught.
            UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Application_UnhandledException);
            if (Debugger.IsAttached)
            {               
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            InitializeComponent();            
            InitializePhoneApplication();
         }


        // This code will be executed when the application is launching (e.g. from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Turns off the counter set in the constructor when launching, so it stays off even
            // with a debugger attached.
            Application.Current.Host.Settings.EnableFrameRateCounter = false;
        }


        // This code will be executed when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e) { }

        // This code will be executed when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e) { }

        // This code will be executed when the application is closing (e.g. user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e) { }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            
            if (Debugger.IsAttached)
            {                
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {              
                Debugger.Break();
            }
            else
            {
                // Without a debugger, any unhandled error only shows a message and is marked
                // handled, so the app keeps running.
                MessageBox.Show("出错!");   
                             
                e.Handled = true;
            }
        }
   
        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;
       

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return; 

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RadPhoneApplicationFrame frame = new RadPhoneApplicationFrame();
            RootFrame = frame;
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;


           

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }


        /// <summary>
        /// Runs once, on the first navigation: only then is the frame shown, and the handler
        /// removes itself.
        /// </summary>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
           

            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;


            // Remove this handler since it is no longer needed
           RootFrame.Navigated -= CompleteInitializePhoneApplication;

        }

        #endregion
    }
}
