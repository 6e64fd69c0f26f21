using InstHostWpf.Services;
using InstInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Creates every page once, shows them in the window's frame and runs their work.
    /// </summary>
    public class PageControl
    {
        private readonly InstallationWindow window;
        private readonly Dispatcher dispatcher;
        private readonly ErrorPage errorPage;
        private readonly Dictionary<PageName, IPage> pages;

        public PageName CurrentPageName { get; private set; }

        public IPage CurrentPage { get; private set; }

        public PageControl(InstallationWindow window, Dispatcher dispatcher)
        {
            this.window = window;
            this.dispatcher = dispatcher;

            errorPage = new ErrorPage(this);
            var installPath = new InstallPathPage(this);
            var externalAssemblies = new ExternalAssembliesPage(this);
            var login = new LoginPage(this);
            var license = new LicensePage(this);
            var registration = new RegistrationPageDemo(this);
            pages = new Dictionary<PageName, IPage>
            {
                { PageName.SoftwareInspectionPage, new SoftwareInspectionPage(this) },
                { PageName.Error, errorPage },
                { PageName.InstallPath, installPath },
                { PageName.DirectorySelection, installPath },
                { PageName.License, installPath },
                { PageName.InstallationType, installPath },
                { PageName.EA, externalAssemblies },
                { PageName.AssemblySelector, externalAssemblies },
                { PageName.Login, login },
                { PageName.AuthorizationPage, login },
                { PageName.RegistrationPage, login },
                { PageName.FolderSelector, login },
                { PageName.LicensePage, license },
                { PageName.Subscription, license },
                { PageName.RegistrationPageDemo, registration },
                { PageName.InstallationMode, registration },
                { PageName.Installation, new InstallationPage(this) },
                { PageName.UninstallOptions, new UninstallOptions(this) }
            };

            NextPage(PageName.SoftwareInspectionPage);
        }

        /// <summary>
        /// Prepares and shows the page on the dispatcher, then runs its work on a worker thread.
        /// Success ends the run well and closes the window with no prompt.
        /// </summary>
        public void NextPage(PageName name, object param = null)
        {
            if (name == PageName.Success)
            {
                dispatcher.Invoke(new Action(() =>
                {
                    CurrentPageName = PageName.Success;
                    window.IsSuccessInstall = true;
                    window.Close();
                }));
                return;
            }

            IPage page = pages[name];
            bool isWorkNeeded = false;
            dispatcher.Invoke(new Action(() =>
            {
                CurrentPageName = name;
                CurrentPage = page;
                page.Prepare(param);
                // Prepare may already have gone on to another page or ended the run.
                if (CurrentPageName == name)
                {
                    window.Main.Navigate(page);
                    isWorkNeeded = page.IsWorkNeeded();
                }
            }));

            if (isWorkNeeded)
            {
                new Thread(page.DoWork) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Shows the error page; in silent mode nobody is there to close it, so the run ends.
        /// </summary>
        public void ErrorPage(PageName sender, ErrorPageInfo info)
        {
            if (SilentInstallerService.IsSilentMode)
            {
                string message = info.IsManyMessages
                    ? string.Join("; ", info.Messages.Select(item => item.Message))
                    : info.Message;
                SilentInstallerService.ExitWithError(info.Title + ": " + message, false);
                return;
            }

            errorPage.ResetState();
            errorPage.SetError(info, sender);
            NextPage(PageName.ErrorPage);
        }

        /// <summary>
        /// Closes the window as failed, without the exit prompt.
        /// </summary>
        public void ExitWithError()
        {
            dispatcher.Invoke(new Action(() =>
            {
                Logger.Write("Exit with error");
                CurrentPageName = PageName.ErrorPage;
                window.IsSuccessInstall = false;
                window.Close();
            }));
        }
    }
}
