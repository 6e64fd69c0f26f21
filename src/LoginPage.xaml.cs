/*
 * Signs the user in, obtains a product license and chooses the next page. Prepare fills the fields
 * from silent-mode input or from a stored login whose password hash is reused. The login button
 * runs Authorize and then GetLicense on worker tasks and awaits them. The results lead to
 * Installation, Subscription, the error page, or an inline error that leaves the form editable. A
 * counter allows three clicks between edits. ChangeState toggles the error visuals and layout, and
 * Block disables input while a request runs.
 */
using SupportLib;
using InstHostWpf.Services;
using InstInterface;
using InstGlobal.UserAuth;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using InstGlobal;
using System.Diagnostics;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page, IPage
    {
        PageName id;
        public AuthorizationService authorizationService;
        /// <summary>
        /// Mirrors the visible error state. DoWork checks it so silent mode does not resubmit after
        /// a failed attempt.
        /// </summary>
        private bool isErrorState;

        PageControl control;
        IProductInstallInstruction product;

        /// <summary>
        /// True only when Prepare filled the fields from a stored login with a password hash; the
        /// click handler then reuses the stored user.
        /// </summary>
        bool isSavedLogin;
        User user;
        /// <summary>
        /// Counts clicks since the last edit or Prepare; from the fourth click on, nothing happens.
        /// </summary>
        int tries;

        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        public LoginPage()
        {
            InitializeComponent();

            title.Text = "Authenticating in CyneRex";
            email.Text = "E-mail:";
            password.Text = "Password:";
            errorMessage.Text = "Invalid email and password combination.";
            buttonText.Content = "Login and continue";

            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add("Password hint");

            isSavedLogin = false;
            tries = 0;
        }

        public LoginPage(PageControl control) : this()
        {
            this.control = control;
            try
            {
                Logger.Write("Initializing authentication service");
                if (authorizationService == null)
                {
                    authorizationService = AuthorizationService.GetInstance();
                }
                // The product is bound once here, and Prepare uses this same reference for the
                // stored-login lookup.
                product = InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = product;
            }
            catch (Exception e)
            {
                Logger.Write("Error in the authorization service initialization: ", e);
                control.ExitWithError();
            }
            id = PageName.Login;

            // Starts with the error visuals hidden and the normal layout margins.
            ChangeState(false);
        }

        public void DoWork()
        {
            // Silent mode submits on its own only while no error is shown, so it stops after a
            // failed attempt.
            if (SilentInstallerService.IsSilentMode && !isErrorState)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Button1_Click(this, new RoutedEventArgs());
                }));
            }
        }

        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            // Example: three failed logins raise tries to 3. The button is re-enabled, but a
            // fourth click is ignored until an edit (TextChanged or PasswordChanged) or Prepare
            // resets the count.
            if (tries < 3)
            {
                tries++;
                Block(true);
                // Field values are read on the UI thread before Task.Run, because the worker
                // cannot touch controls.
                string login = emailLabel.Text;
                string password = passwordLabel.Password;
                ErrCode error = ErrCode.ERR_OK_ERR_SUCCESSFULL;
                if (authorizationService != null)
                {
                    Logger.Write("Authentication attempt");
                    await Task.Run(() =>
                        {
                            // With isSavedLogin set, the field password holds the stored hash, so the
                            // registry-loaded user object is used unchanged.
                            if (!isSavedLogin)
                            {
                                user = new User() { Login = login, Password = password };
                            }

                            authorizationService.Authorize(user);
                            // Authorize's result is read back from the service's ErrorCode
                            // property.
                            error = authorizationService.ErrorCode;
                        });
                }

                if (error == ErrCode.ERR_OK_ERR_SUCCESSFULL)
                {
                    // The inputs stay blocked on this path; Prepare unblocks them if the page is
                    // shown again.
                    ChangeState(false);
                    try
                    {
                        await Task.Run(() =>
                        {
                            // The returned value is not used; the outcome is read afterwards from
                            // ErrorCode, ProductLicense and Accessibilities.
                            return authorizationService.GetLicense();
                        });
                        if (authorizationService.ErrorCode != ErrCode.ERR_OK_ERR_SUCCESSFULL)
                        {
                            // A license error offers a retry, with its text taken from the error
                            // code's description.
                            control.ErrorPage(this.id, new ErrorPageInfo { IsManyMessages = false, IsRepeatable = true, Title = "Error obtaining license", Message = EnumSupport.GetEnumDescription(authorizationService.ErrorCode) });
                        }
                        else if (authorizationService.ProductLicense != null)
                        {
                            // A license in hand goes straight to installation; otherwise a
                            // non-empty Accessibilities list leads to the Subscription page.
                            control.NextPage(PageName.Installation, null);
                        }
                        else
                        {
                            if (authorizationService.Accessibilities.Count != 0)
                            {
                                control.NextPage(PageName.Subscription, null);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write("Error of obtaining the license:", ex);
                        control.ErrorPage(this.id, new ErrorPageInfo { IsRepeatable = true, Message = "The license was not obtained", Title = "Error obtaining license" });
                    }
                }
                else if (error == ErrCode.ERR_TOO_MANY_INVALID_LOGIN_ATTEMPTS)
                {
                    Logger.Write("Too many login attempts");
                    // These known errors replace the default error text and re-enable the inputs
                    // for another try.
                    ChangeState(true, "Too many login attempts");
                    Block(false);
                }
                else if (error == ErrCode.ERR_SERVER_CONNECTION_ERROR)
                {
                    Logger.Write("No connection to authorization server");
                    ChangeState(true, "No connection to authorization server");
                    Block(false);
                }
                else
                {
                    Logger.Write("Authentication error" + error.ToString());
                    // Any other code shows the default invalid-combination text.
                    ChangeState(true);
                    Block(false);
                }
            }
        }

        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write("Open external link");
                // Opens the password-hint page with the system's default handler; a failure is
                // only logged.
                Process.Start("https://userarea.example/lk/ForgetPassword.aspx");
            }
            catch (Exception ex)
            {
                Logger.Write("Error opening link:", ex);
            }
        }

        private void ChangeState(bool isErrorState, String message = null)
        {
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                // This is the layout with no error. The error layout moves the button and the hint
                // link down by 41 each (222 to 263, 108 to 67) to make room for the message.
                loginButton.Margin = new Thickness(180, 222, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 108);
            }
            else
            {


                errorIcon.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
                loginButton.Margin = new Thickness(180, 263, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 67);

                // Without a message, the default text is restored, because an earlier error may
                // have replaced it.
                if (message != null)
                {
                    errorMessage.Text = message;
                }
                else
                {
                    Logger.Write("Invalid E-mail/password combination.");
                    errorMessage.Text = "Invalid email and password combination.";
                }
            }
        }

        private void Block(bool isBlocked)
        {
            // Disables every input and swaps the button caption for the loading indicator while a
            // request runs.
            loginButton.IsEnabled = !isBlocked;
            emailLabel.IsEnabled = !isBlocked;
            passwordLabel.IsEnabled = !isBlocked;
            remindLabel.IsEnabled = !isBlocked;

            if (isBlocked)
            {
                buttonText.Visibility = Visibility.Hidden;
                loading.Visibility = Visibility.Visible;
            }
            else
            {
                buttonText.Visibility = Visibility.Visible;
                loading.Visibility = Visibility.Hidden;
            }
        }

        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the email after a stored login clears both fields and leaves saved-login
            // mode, so the next click builds a new user from typed text.
            if (isSavedLogin)
            {
                isSavedLogin = false;
                emailLabel.Text = "";
                passwordLabel.Password = "";
            }
        }

        public void Pause() { }

        public void Continue() { }

        public void Prepare(object param = null)
        {
            // Each visit restarts the attempt count and drops saved-login mode before the fields
            // are refilled.
            tries = 0;
            isSavedLogin = false;

            // Fills the fields on the page's dispatcher.
            this.Dispatcher.Invoke(PrepareDispatcher);

            Block(false);
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        private void PrepareDispatcher()
        {
            // Credentials supplied for silent mode take precedence over the stored login.
            if (!string.IsNullOrEmpty(SilentInstallerService.InputLogin))
            {
                this.emailLabel.Text = SilentInstallerService.InputLogin;
                this.passwordLabel.Password = SilentInstallerService.InputPassword;
                isSavedLogin = false;
            }
            else
            {
                // Looks up a stored user keyed by manufacturer, locale and product name.
                user = UserAuthInfo.GetAuthInfoFromRegistry(product.ProductDescription.Manufacturer, product.ProductDescription.Locale, product.ProductDescription.Name);
                ErrCode errorCode = ErrCode.ERR_OK_ERR_SUCCESSFULL;
                if (user != null)
                {
                    if (!String.IsNullOrEmpty(user.Login) && !String.IsNullOrEmpty(user.PasswordHash))
                    {
                        // ResolveUserLogin turns the stored login into the text shown in the email
                        // box.
                        emailLabel.Text = UserAreaFunctions.Instance.ResolveUserLogin(user.Login, out errorCode);
                        // The hash only fills the password box; the click handler sends the stored
                        // user object, not the box text.
                        passwordLabel.Password = user.PasswordHash;
                        isSavedLogin = true;
                    }
                }
                else
                {
                    // With no stored user, both fields are cleared; a stored user lacking a login
                    // or hash leaves them as they were.
                    emailLabel.Text = "";
                    passwordLabel.Password = "";
                }
            }
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any email edit restarts the attempt count and hides a shown error.
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any password edit restarts the attempt count and hides a shown error.
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }
    }
}
