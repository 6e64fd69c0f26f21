/*
 * Lets the user choose two uninstall options: deleting the program directory and deleting user
 * data from AppData. The choices are written into the shared product instruction, and the page
 * then moves to directory selection. Prepare unchecks both boxes each time the page is shown.
 */
using InstInterface;
using InstHostWpf.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using InstGlobal;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for UninstallOptions.xaml
    /// Страница выбора параметров удаления
    /// </summary>
    public partial class UninstallOptions : Page, IPage
    {
        // Контроллер страниц
        private PageControl control;
        public UninstallOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Texts are set only here, so the parameterless constructor yields a page with no
        /// controller and default texts.
        /// </summary>
        public UninstallOptions(PageControl control) : this()
        {
            // Контроллер
            this.control = control;

            // Инициализация компонентов
            title.Text = "Deletion parameters";

            // Опция 1
            deleteAllCheck.Content = "Delete program directory completely";
            deleteAllMessage.Text = "Some logs and settings may not have been deleted from program directory. Select this option if you don't need this data.";

            // Опция 2
            deleteFromAppCheck.Content = "Delete user data from AppData";
            deleteFromAppDataMessage.Text = "Most of the program settings have been kept in the AppData. Select this option if you don't need to keep them.";

            continueButton.Content = "Continue";
        }

        public void Continue()
        {
            return;
        }

        public void DoWork()
        {
            return;
        }

        public bool IsWorkNeeded()
        {
            return false;
        }

        public void Pause()
        {
            return;
        }

        public void Prepare(Object param = null)
        {
            // Both options start unchecked on each visit, so a deletion must be chosen again every
            // time.
            deleteAllCheck.IsChecked = false;
            deleteFromAppCheck.IsChecked = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each flag follows its box, so a box unchecked on a later pass clears an earlier
            // choice.
            InstructionLoader.GetInstance().product.UninstallIsDeleteFromAppData = deleteFromAppCheck.IsChecked == true;
            // IsChecked is a nullable bool; comparing it with true maps both unchecked and
            // indeterminate to false.
            InstructionLoader.GetInstance().product.UninstallIsDeleteFromProgramFiles = deleteAllCheck.IsChecked == true;
            control.NextPage(PageName.DirectorySelection);
        }
    }
}
