/*
 * Checks the installation requirements for the loaded product, then moves to the setup page that
 * the product's status calls for. The constructor hooks a Defined callback on the shared
 * requirement service; the callback clears IsSuccess and collects a message for each unavailable
 * requirement. DoWork clears the messages, calls Define and then reads those results, so they
 * reflect the callback only if Define invokes it before returning. Only Prepare sets IsSuccess
 * back to true.
 */
using InstHostWpf.Services;
using InstInterface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for SoftwareInspectionPage.xaml
    /// Страница диагностики платформы интстаяции, и пререквезитов(Диагностика Платформы и пререквезитов)
    /// </summary>
    public partial class SoftwareInspectionPage : Page, IPage
    {
        // Состояния страницы
        // 0 - страница провала проверки
        // 1 - страница успешной проверки
        private bool IsSuccess = true;

        private PageControl control;
        private PageName id;
        private RequirementService service;
        /// <summary>
        /// Holds a message and a link for each failed requirement and is handed to the error page.
        /// </summary>
        private List<MessageStruct> messages;

        private SoftwareInspectionPage()
        {
            InitializeComponent();
            title.Text = "Preparing installation";
        }

        public SoftwareInspectionPage(PageControl control) : this()
        {

            // Контроллер
            this.control = control;

            id = PageName.SoftwareInspectionPage;

            // Ошибки при проверке
            messages = new List<MessageStruct>();

            // Сервис проверки
            service = RequirementService.GetInstance();
            IProductInstallInstruction info = InstructionLoader.GetInstance().product;
            // The requirement service is given a list holding only this product.
            service.Soft = new List<IProductInstallInstruction>() { info };


            // Failures are only appended here; DoWork and Prepare clear the list between runs.
            service.Defined = () =>
            {
                foreach (var requirement in service.Requirements)
                {
                    if (!requirement.IsAvailable)
                    {
                        IsSuccess = false;
                        messages.Add(new MessageStruct() { Message = requirement.WarningText, ExternalLink = requirement.ExternalLink });
                    }

                }
            };
        }

        public void DoWork()
        {
            // Очистка перед проверкой
            messages.Clear();

            service?.Define();


            var info = InstructionLoader.GetInstance().product;

            PageName nextPage = PageName.License;
            // The first matching test wins, so the order sets precedence. Example: a product with
            // status ManageLicenseInApplication and IsFreeDemo set to "true" goes to
            // DirectorySelection, and any status not listed keeps License.
            if (info.Status == ProductInstructionStatusEnum.InstallationType)
            {
                nextPage = PageName.InstallationType;
            }
            else if (info.GetCustomParam("IsFreeDemo") == "true")
            {
                nextPage = PageName.DirectorySelection;
            }
            else if (info.Status == ProductInstructionStatusEnum.ManageLicenseInApplication)
            {
                nextPage = PageName.RegistrationPage;
            }
            else if (info.Status == ProductInstructionStatusEnum.Uninsatllation)
            {
                nextPage = PageName.UninstallOptions;
            } 
            else if (info.Status == ProductInstructionStatusEnum.Norutine)
            {
                nextPage = PageName.RegistrationPage;
            }

            if (IsSuccess)
            {
                control.NextPage(nextPage);
            }
            else
            {
                // A repeatable error page that lists every collected message and offers a Skip
                // button.
                control.ErrorPage(id, new ErrorPageInfo()
                {
                    Title = "Error validating hardware",
                    IsManyMessages = true,
                    IsRepeatable = true,
                    Messages = messages,
                    AdditionalButtonName = "Skip",
                    AdditionalButtonAction = (object o, RoutedEventArgs args) =>
                    {
                        // Skip ignores the failed checks and continues to the page chosen above.
                        control.NextPage(nextPage);
                    }
                });
            }
        }
        public bool IsWorkNeeded()
        {
            return true;
        }

        public void Pause()
        {
            return;
        }

        public void Continue()
        {
            return;
        }

        public void Prepare(Object param = null)
        {
            // Resets the result so an earlier failed check does not carry into the next DoWork.
            IsSuccess = true;
            messages.Clear();
        }
    }
}
