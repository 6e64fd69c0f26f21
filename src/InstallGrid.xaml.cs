/*
 * User control whose label is set to the text "Installing" when it is created.
 */
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for InstallGrid.xaml
    /// </summary>
    public partial class InstallGrid : UserControl
    {
        public InstallGrid()
        {
            InitializeComponent();
            InstallLabel.Content = "Installing";
        }
    }
}
