/*
 * Asks the user to sign in again before a licence is reinstalled, and prefills the form from
 * credentials stored in the registry for the product. A click copies only the edited fields into
 * the stored user and runs Authorize on a worker task. On success it closes the dialog with a true
 * result; otherwise it shows the error row and unblocks the form. The loginChanged and
 * passwordChanged flags decide whether the boxes' contents replace the stored login and password
 * hash. The tries field limits a run of failed clicks to three until either box is edited.
 */
using InstGlobal;
using UserAuth = InstGlobal.UserAuth;
using InstInterface;
using InstHostWpf.Services;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SupportLib;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for ReloadLicenseWindow.xaml
    /// Авторизация пользователя перед переустановкой лицензии(Вариант окна)
    /// </summary>
    public partial class ReloadLicenseWindow : Window
    {
        // Переменные состояния
        int tries = 0;
        /// <summary>
        /// The user passed to Authorize. Prepare loads it from the registry or creates an empty
        /// one, so it is non-null once the product constructor has run.
        /// </summary>
        UserAuth.User user;
        ProductDescription product;

        bool isErrorState;
        private AuthorizationService authorizationService;
        private bool loginChanged;
        private bool passwordChanged;

        public ReloadLicenseWindow()
        {
            InitializeComponent();
            title.Text = "Authenticating in CyneRex";
            email.Text = "E-mail:";
            password.Text = "Password:";
            errorMessage.Text = "Invalid email and password combination.";
            buttonText.Content = "Login and continue";
            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add("Password hint");
            tries = 0;
        }
        // Конструктор
        public ReloadLicenseWindow(ProductDescription product) : this()
        {
            this.product = product;
            ChangeState(false);

            // Must be set before Prepare, which writes the product into the service.
            authorizationService = AuthorizationService.GetInstance();
            Prepare();
        }
        // Конструктор с закрытием сплеш-скрина
        public ReloadLicenseWindow(ProductDescription product, SplashScreen splash) : this(product)
        {
            if (splash != null)
            {
                // Closes the splash screen at once, with no fade.
                splash.Close(TimeSpan.Zero);
            }
        }

        // Подготовка окна перед вызовом
        void Prepare(Object param = null)
        {
            tries = 0;

            // Invoke runs the delegate synchronously on the window's UI thread, so the boxes are
            // filled before the lines below run.
            Dispatcher.Invoke(() =>
            {
                authorizationService.CurrentProductDescription = product;
                user = UserAuthInfo.GetAuthInfoFromRegistry(product.Manufacturer, product.Locale, product.Name);
                if (user != null)
                {
                    // The boxes are filled only when both the stored login and the hash exist. A
                    // partial record keeps the user object as loaded and leaves the boxes
                    // untouched.
                    if (!String.IsNullOrEmpty(user.Login) && !String.IsNullOrEmpty(user.PasswordHash))
                    {
                        ErrCode err = default;
                        emailLabel.Text = UserAreaFunctions.Instance.ResolveUserLogin(user.Login, out err);
                        // The password box shows the stored hash, not a typed password. While
                        // passwordChanged stays false, a click does not overwrite user.Password,
                        // so the loaded record is submitted unchanged.
                        passwordLabel.Password = user.PasswordHash;
                    }
                }
                else
                {
                    user = new UserAuth.User();
                    emailLabel.Text = "";
                    passwordLabel.Password = "";
                }
            });

            Block(false);
            if (isErrorState)
            {
                ChangeState(false);
            }
            // Cleared after the fill so the values just loaded count as unedited, even if setting
            // them raised the change handlers.
            loginChanged = false;
            passwordChanged = false;
        }

        // Блокировка интеракции с окном
        void Block(bool isBlocked)
        {
            loginButton.IsEnabled = !isBlocked;
            emailLabel.IsEnabled = !isBlocked;
            passwordLabel.IsEnabled = !isBlocked;
            remindLabel.IsEnabled = !isBlocked;
            if (isBlocked)
            {
                buttonText.Visibility = Visibility.Hidden;
                loading.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                buttonText.Visibility = Visibility.Visible;
                loading.Visibility = Visibility.Hidden;
                return;
            }
        }

        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                loginButton.Margin = new Thickness(180, 222, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 108);
                return;
            }

            errorIcon.Visibility = Visibility.Visible;
            errorMessage.Visibility = Visibility.Visible;
            // Showing the error row moves the login button 41 units down (top 222 to 263) and the
            // hint link the same amount (bottom 108 to 67).
            loginButton.Margin = new Thickness(180, 263, 180, 0);
            remindLabel.Margin = new Thickness(0, 0, 0, 67);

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

        // Обработчик кнопки с начатием процесса авторизации
        private async void Button1_Click(object sender, RoutedEventArgs e)
        {
            if (tries < 3)
            {
                tries += 1;

                Block(true);


                // Only edited fields replace the stored values; unedited ones keep what Prepare
                // loaded from the registry.
                if (passwordChanged)
                {
                    user.Password = passwordLabel.Password;
                }

                if (loginChanged)
                {
                    user.Login = emailLabel.Text;
                }
                ErrCode error = ErrCode.None;

                if (authorizationService != null)
                {
                    Logger.Write("Authentication attempt");
                    // The lambda captures error, sets it on the worker thread, and the code reads
                    // it after the await.
                    await Task.Run(() =>
                    {
                        authorizationService.Authorize(user);
                        error = authorizationService.ErrorCode;
                    });
                }

                if (error == ErrCode.None)
                {
                    Logger.Write("Successful authorization");
                    ChangeState(false);
                    // Setting DialogResult closes a window opened with ShowDialog and returns true
                    // to its caller.
                    DialogResult = true;
                    return;
                }
                // The too-many-attempts code gets its own message; every other non-None code falls
                // through to the default credentials message.
                if(error == ErrCode.TOO_MANY_LOGIN_ATTEMPTS)
                {
                    Logger.Write("Too many login attempts");
                    ChangeState(true, "Too many login attempts");
                    Block(false);
                    return;
                }

                Logger.Write("Authentication error" + error.ToString());
                ChangeState(true);
                Block(false);
                return;
            }
            // After three failed attempts, clicks do nothing until a box is edited.
            return;
        }

        // Обработчик ссылка на сброс пароля
        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write("Open external link");
                // If the link cannot be opened, the error is logged and the window stays as it is.
                Process.Start("https://userarea.example/lk/ForgetPassword.aspx");
            }
            catch(Exception ex)
            {
                Logger.Write("Error opening link:",ex);
            }

        }

        /// <summary>
        /// Shared by the e-mail box and the password box. The first focus of each box clears its
        /// prefilled value and marks it edited. Example: a box showing the stored hash is emptied
        /// on focus, and whatever is typed then replaces user.Password on the next click.
        /// </summary>
        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            if(sender is TextBox box)
            {
                if (!loginChanged)
                {
                    box.Text = "";
                }
                loginChanged = true;
            }

            if(sender is PasswordBox pbox)
            {
                if (!passwordChanged)
                {
                    pbox.Password = "";
                }
                passwordChanged = true;
            }
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit restarts the three-attempt count and hides a stale error.
            tries = 0;
            loginChanged = true;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            tries = 0;
            passwordChanged = true;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }
    }
}
