/*
 * Code-behind for a WPF window whose bindings resolve against the view model passed to its
 * constructor.
 */
using System.Windows;
using Datum.Help.ViewModel;

namespace Datum.Help.View
{
    /// <summary>
    /// Interaction logic for LicenseFileWindow.xaml
    /// </summary>
    public partial class LicenseFileWindow : Window
    {
        public LicenseFileWindow(LicenseFileWindowViewModel viewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent, once the bindings exist.
            this.DataContext = viewModel;
        }
    }
}
