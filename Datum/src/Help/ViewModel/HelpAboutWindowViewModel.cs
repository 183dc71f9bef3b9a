using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Input;
using Welsaro.Components.MVVM;

namespace Datum.Help.ViewModel
{
    public class HelpAboutWindowViewModel
    {
        public string ApplicationName { get { return "Umetrix Data"; } }
        public string CopyrightString { get; private set; }
        public string WebURL { get { return "www.miroria.com"; } }
        public string VersionString { get; private set; }

        public ICommand ShowWebSiteCommand { get; private set; }

        private RelayCommand _showWelsaroLicenseCommand;
        public ICommand ShowWelsaroLicenseCommand
        {
            // The command is created on first access and cached, so later reads return the same
            // instance.
            get { return _showWelsaroLicenseCommand ?? (_showWelsaroLicenseCommand = new RelayCommand(param => ShowWelsaroLicenseWindow())); }
        }
        private void ShowWelsaroLicenseWindow()
        {
            // ShowDialog blocks until the license window closes, so only one license window opens
            // from here at a time.
            View.LicenseFileWindow licenseFileWindow = new View.LicenseFileWindow(new LicenseFileWindowViewModel(@"Welsaro License Agreement.rtf", "License Agreement"));
            licenseFileWindow.ShowDialog();
        }

        private RelayCommand _showAdditionalLicenseCommand;
        public ICommand ShowAdditionalLicenseCommand
        {
            get { return _showAdditionalLicenseCommand ?? (_showAdditionalLicenseCommand = new RelayCommand(param => ShowAdditionalLicensesWindow())); }
        }
        private void ShowAdditionalLicensesWindow()
        {
            View.LicenseFileWindow licenseFileWindow = new View.LicenseFileWindow(new LicenseFileWindowViewModel(@"License.txt", "Addional License Information"));
            licenseFileWindow.ShowDialog();
        }

        public HelpAboutWindowViewModel()
        {
            // The end year comes from the current clock, so the range moves forward each year
            // without a rebuild.
            CopyrightString = string.Format("©2005 - {0} Miroria Communications", DateTime.Now.Year);
            VersionString = string.Format("Version: {0}", Application.ProductVersion);

            ShowWebSiteCommand = new RelayCommand(param => ShowWebSite());
        }

        private void ShowWebSite()
        {
            // Any exception from starting the process is caught and ignored, so a failed launch
            // leaves the dialog as it was.
            try
            {
                Process p = new Process();
                // The bare host name is passed as the file to start.
                p.StartInfo.FileName = WebURL;
                p.Start();
            }
            catch
            {
            }
        }
    }
}
