/*
 * Signs a user in. The form is first checked locally, then the credentials go to
 * CheckScanApi.Authenticate, whose callback is marshalled back to the UI thread through the
 * Dispatcher. On success the person's name, id and a user@server login name are exposed, the
 * server is saved to settings for next time, and the dialog closes with a true result.
 */
using System;
using System.Windows;
using JaltaZo.WebApi;

namespace JaltaZo
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        public string LoginName { get; private set; }
        public string PersonName { get; private set; }
        public int PersonId { get; private set; }

        public LoginWindow()
        {
            InitializeComponent();
            // Prefills the server saved by the last successful login.
            this.txtServer.Text = Properties.Settings.Default.Host;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateForm())
                return;

            // Disabling the window blocks a second submit while the request is pending. It is
            // re-enabled only on failure.
            IsEnabled = false;

            CheckScanApi.Authenticate(this.txtServer.Text, this.txtUsername.Text, this.txtPassword.Password, r => {
                this.Dispatcher.Invoke(() =>
                {
                    // A failed request is reported as an unreachable server. A response flagged as
                    // an error shows its own text, or a default message when that text is empty.
                    if (!r.Success)
                        Warning("Server was not found.", "Login Failed");
                    else if (r.Data?.HasError() == true)
                        Warning(r.Data.Data.Or("Username or password was incorrect."), "Login Failed");
                    else
                    {
                        this.LoginName = this.txtUsername.Text + "@"+ this.txtServer.Text;
                        this.PersonName = r.Data.Data;
                        this.PersonId = r.Data.Id;                      
                        this.DialogResult = true;
                        // The host is saved only after a successful login, so a mistyped server is
                        // never remembered.
                        Properties.Settings.Default.Host = txtServer.Text;
                        Properties.Settings.Default.Save();
                        Close();
                        return;
                    }
                    IsEnabled = true;
                });
            });
        }

        private void Warning(string message, string title=null)
        {

            MessageBox.Show(this, message, 
                title.Or("Warning"), 
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private bool ValidateForm()
        {
            if(
                 StringExtensions.HasValue(txtServer.Text) && 
                 StringExtensions.HasValue(txtUsername.Text) && 
                 StringExtensions.HasValue(txtPassword.Password) )
            {
                // Lower-casing first lets letters of either case pass. Besides letters, only
                // digits, hyphens and underscores are allowed, so a name such as "my.church" is
                // rejected.
                if (System.Text.RegularExpressions.Regex.IsMatch(txtServer.Text.ToLower(), "[^a-z0-9\\-_]"))
                {
                    Warning("Invalid server name. Correct the server name and try again.", null);
                    return false;
                }
                return true;
            }
            Warning("Invalid entry. Fill out all fields and try again.");
            return false;
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            App.StartHelp();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the cursor in the first field the user still has to fill.
            if (!String.IsNullOrEmpty(txtServer.Text))
                txtUsername.Focus();
            else
                txtServer.Focus();
        }
    }
}
