/*
 * Login dialog used by MainWindow.ShowLogin: it fills in the current user's name, logs in through
 * UserManager.LoginAsync and closes with DialogResult true on success. Errors stay in the window
 * so the user can try again.
 */
using System.Windows;
using Newtonsoft.Json;
using RenroLor.Logics.Managers;
using RenroLor.minecraft;
using RenroLor.minecraft.DTOs;

namespace RenroLor.Views.Login
{
    /// <summary>
    /// Asks for the account's password and logs in; DialogResult is true once the user is saved.
    /// </summary>
    public partial class RefreshUserWindow : BaseWindow
    {
        /// <summary>
        /// Handed by MainWindow.RefreshUser to its callback to say how the token refresh ended.
        /// </summary>
        public enum RefreshResult
        {
            Success,
            Offline,
            InvalidCredentials
        }

        public RefreshUserWindow()
        {
            InitializeComponent();
            var user = UserManager.Current.Data.CurrentUser;
            if (user != null)
                txtUsername.Text = user.Username;
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            btnLogin.IsEnabled = false;
            txtError.Text = "";
            try
            {
                var response = await UserManager.Current.LoginAsync(txtUsername.Text, pwdPassword.Password);
                // An answer that carries an error is shown, and the window stays open.
                if (response.GetError() != null)
                    txtError.Text = response.GetErrorMessage();
                else
                    DialogResult = true;
            }
            catch (Authentication.HttpException ex)
            {
                // Apart from network failures, the error body is read as a JSON Response for its
                // errorMessage.
                txtError.Text = ex.IsNetworkError ? "The account service can't be reached." : JsonConvert.DeserializeObject<Response>(ex.Response).errorMessage;
            }
            btnLogin.IsEnabled = true;
        }
    }
}
