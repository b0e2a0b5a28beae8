/*
 * A modal dialog that shows the MAC and the account's status and expiry as the portal sent them;
 * OK closes it with a true result.
 */
using System.Windows;
using belreren.M3U.Xtream.Entities;

namespace belreren.Views
{
    /// <summary>The portal account of this player's MAC.</summary>
    public partial class UserInfo : Window
    {
        public UserInfo(string mac, MacInfo accountInfo)
        {
            InitializeComponent();
            MacText.Text = "MAC: " + mac;
            StatusText.Text = "Status: " + accountInfo.UserInfo.status;
            ExpiryText.Text = "Expires: " + accountInfo.UserInfo.exp_date;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
