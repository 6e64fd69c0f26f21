/*
 * Registers a new account from an e-mail address alone and then fetches a licence for it, as one
 * page of the installer's flow. A click validates the address, runs the service's Registration and
 * GetLicense calls on a worker task, and hands control to the page controller. On success it goes
 * to directory selection, an existing login goes to the regular registration page, and other
 * failures go to the controller's error page. Two fields shape the UI: tries caps clicks at three
 * until the text changes or Prepare runs, and isErrorState records whether ChangeState has shown
 * the error row.
 */
using InstGlobal;
using UserAuth = InstGlobal.UserAuth;
using InstInterface;
using InstHostWpf.Services;
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using SupportLib;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for RegistrationPageDemo.xaml
    /// Страница регистрации пользователя с получением ключа
    /// </summary>
    public partial class RegistrationPageDemo : Page, IPage
    {
        private PageControl control; // Контроллер страниц
        private PageName id; // Идентификатор страницы

        /// <summary>
        /// Set only by the constructor that takes a controller; a page built with the parameterless
        /// constructor has neither a service nor a controller.
        /// </summary>
        public AuthorizationService authorizationService;

        private bool isErrorState;
        /// <summary>
        /// Checked at the start of NextButtonClick and reset by EmailTextBox_TextChanged and
        /// Prepare. Example: three clicks with a bad address show the error three times, and a
        /// fourth click does nothing until the text is edited.
        /// </summary>
        private int tries = 0;

        public bool IsWorkNeeded() => false;

        public RegistrationPageDemo()
        {
            InitializeComponent();
            title.Text = "Create an account to continue installation";
            message.Text = "Enter your valid E-mail and your account will be registered automatically";
            errorMessage.Text = "This E-mail already has a demo-version licence associated with it";
            buttonText.Content = "Continue";
            AccountLink.Inlines.Clear();
            AccountLink.Inlines.Add("У меня уже есть аккаунт CyneRex");
            tries = 0;
        }
        public RegistrationPageDemo(PageControl control) : this()
        {
            // Контроллер
            this.control = control;



            id = PageName.RegistrationPageDemo;

            // Инициализация сервиса валидации
            try
            {
                Logger.Write("Initializing authentication service");
                // The field has no initializer, so on a fresh instance this check passes and the
                // shared instance is fetched here.
                if (authorizationService == null)
                {
                    authorizationService = AuthorizationService.GetInstance();
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error in the authorization service initialization: ",ex);
                // Leaving is handed to the controller; the constructor itself carries on and still
                // runs ChangeState below.
                control.ExitWithError();
            }
            ChangeState(false);
        }

        // Работа страницы не требуется
        public void DoWork()
        {
            return;
        }

        private async void NextButtonClick(object sender, RoutedEventArgs e)
        {
            if (tries < 3)
            {
                tries += 1;
                ChangeState(false);

                // Disables input and swaps the caption for the loading indicator. Only the
                // invalid-address branch below and Prepare re-enable it, so after any navigation
                // the page stays blocked until it is prepared again.
                Block(true);

                string login = emailTextBox.Text;

                bool isValidEmail = authorizationService.IsCorrectEmail(login);

                ErrCode error = ErrCode.None;
                if (isValidEmail)
                {
                    Logger.Write("registration attempt");
                    try
                    {
                        // The lambda writes the captured error local on the worker thread; it is
                        // read only after the await, back on the UI context.
                        await Task.Run(() =>
                        {
                            // The account is created with an empty password, so the e-mail is the
                            // only user input.
                            authorizationService.Registration(new UserAuth.User()
                            {
                                Login = login,
                                Password = ""
                            });
                            error = authorizationService.ErrorCode;
                        });
                        // An existing login is not treated as an error: the user goes to the
                        // regular registration page with the e-mail passed as the page parameter.
                        if (error == ErrCode.LOGIN_EXIST)
                        {
                            control.NextPage(PageName.RegistrationPage, login);
                            return;
                        }
                        // A failed registration asks for no licence and leaves its ErrorCode for
                        // the check below. The returned flag is not inspected; success is judged
                        // only by the service's ErrorCode read after the task.
                        bool isLicense = error == ErrCode.None && await Task.Run(() => authorizationService.GetLicense());
                        // Read again after the licence call. It reflects GetLicense when that ran,
                        // and the registration result when a registration error skipped it.
                        if (authorizationService.ErrorCode != ErrCode.None)
                        {
                            control.ErrorPage(id, new ErrorPageInfo()
                            {
                                IsManyMessages = false,
                                IsRepeatable = true,
                                Title = "Error obtaining license",
                                Message = EnumSupport.GetEnumDescription(authorizationService.ErrorCode)
                            });
                            return;
                        }
                        control.NextPage(PageName.DirectorySelection);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // An exception from either service call ends here, with a repeatable error
                        // page and a fixed message instead of the service's error description.
                        Logger.Write("Error of obtaining the license:", ex);
                        control.ErrorPage(id, new ErrorPageInfo()
                        {
                            IsRepeatable = true,
                            Message = "The license was not obtained",
                            Title = "Error obtaining license"
                        });
                        return;
                    }
                }

                // Reached only when IsCorrectEmail rejects the address; input is unblocked so the
                // user can correct it.
                ChangeState(true, "Invalid E-mail address");
                Block(false);
                return;
            }
            return;
        }

        private void AccountLink_Click(object sender, RoutedEventArgs e)
        {
            control.NextPage(PageName.RegistrationPage);
        }

        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                // This is the layout without the error row; showing the row moves the button and
                // the link 39 units down.
                nextButton.Margin = new Thickness(180, 217, 180, 0);
                linkLabel.Margin = new Thickness(185, 272, 185, 0);
                return;
            }

            errorIcon.Visibility = Visibility.Visible;
            errorMessage.Visibility = Visibility.Visible;
            nextButton.Margin = new Thickness(180, 256, 180, 0);
            linkLabel.Margin = new Thickness(185, 311, 185, 0);

            if (message != null)
            {
                Logger.Write("Registration error" + message);
                errorMessage.Text = message;
            }
            else
            {
                Logger.Write("Registration error: This E-mail already has a demo-version licence associated with it");
                errorMessage.Text = "This E-mail already has a demo-version licence associated with it";
            }
        }

        // Блокировка интеракции с окном
        private void Block(bool isBlocked)
        {
            nextButton.IsEnabled = !isBlocked;
            linkLabel.IsEnabled = !isBlocked;
            emailTextBox.IsEnabled = !isBlocked;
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

        // Подготовка страницы к вызову
        public void Prepare(Object param = null)
        {
            // Runs each time the page is shown: it clears the click count, unblocks input, hides
            // any error and empties the address.
            tries = 0;
            Block(false);
            if(isErrorState)
            {
                ChangeState(false);
            }
            emailTextBox.Text = "";
        }

        public void Pause()
        {
            return;
        }
        public void Continue()
        {
            return;
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing the address re-arms the three-click limit and hides a stale error.
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }


    }
}
