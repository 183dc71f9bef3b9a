/*
 * Hosts the about dialog: the window is built from its XAML, then uses the view model it is given
 * as its binding source.
 */
using System.Windows;
using Datum.Help.ViewModel;

namespace Datum.Help.View
{
    /// <summary>
    /// Interaction logic for HelpAboutWindow.xaml
    /// </summary>
    public partial class HelpAboutWindow : Window
    {
        private HelpAboutWindowViewModel _viewModel;

        public HelpAboutWindow(HelpAboutWindowViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            this.DataContext = _viewModel;
        }
    }
}
