/*
 * Code-behind that loads the XAML resource dictionary of shared app styles.
 */
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Styles
{
    public partial class AppStyles : ResourceDictionary
    {
        public AppStyles()
        {
            InitializeComponent();
        }
    }
}
