/*
 * Code-behind for the help page; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace PhoneDirect3DXamlAppInterop
{
    public partial class PivotPage1 : PhoneApplicationPage
    {
        // Constructor
        public PivotPage1()
        {
            InitializeComponent();
        }
    }
}
