/*
 * Modal window asking whether to cancel installation or, in uninstall mode, removal; Yes sets
 * DialogResult to true, which closes a window opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для ExitConfirm.xaml
    /// </summary>
    public partial class ExitConfirm : Window
    {
        public ExitConfirm()
        {
            InitializeComponent();
            Question.Text = "Are you sure you want to cancel the installation process?";
            YesButton.Content = "Yes";
            NoButton.Content = "No";
            Title = "CyneRex Installer";
        }
        /// <summary>
        /// Runs the parameterless constructor first, then swaps in the removal wording.
        /// </summary>
        public ExitConfirm(bool isUninstallMode = false) : this()
        {
            if (isUninstallMode)
            {
                Question.Text = "Are you sure you want to cancel the removal process?";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
