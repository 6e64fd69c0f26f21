using InstInterface;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SupportLib
{
    /// <summary>
    /// A list row showing a licence the user can choose.
    /// </summary>
    public class ListItemsContainer : Grid
    {
        private readonly TextBlock text;

        public SaleHardwareAccessibility License { get; }

        public ListItemsContainer(SaleHardwareAccessibility license)
        {
            License = license;
            text = new TextBlock()
            {
                Text = string.Format("Licence {0}, cost {1}", license.Sale.Id, license.Cost),
                Margin = new Thickness(4)
            };
            Children.Add(text);
        }

        /// <summary>
        /// Colours the text; a selected row is bold.
        /// </summary>
        public void SetColor(Brush brush, bool isSelected)
        {
            text.Foreground = brush;
            text.FontWeight = isSelected ? FontWeights.Bold : FontWeights.Normal;
        }
    }
}
