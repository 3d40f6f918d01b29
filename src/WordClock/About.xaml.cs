/*
 * Code-behind for the about page: the constructor underlines the tbmail text so it reads as a
 * link, and tapping it opens the phone's email composer addressed to a fixed contact.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Resources;
using Microsoft.Phone.Tasks;

namespace WordClock
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
            tbmail.TextDecorations = TextDecorations.Underline;
 

        }

        private void tbmail_Tap(object sender, GestureEventArgs e)
        {

            EmailComposeTask task = new EmailComposeTask();


            task.To = "contact@timeapp.example";
            // Show hands over to the system compose screen, where the user sends or discards the
            // mail.
            task.Show();
        }
    }
}
