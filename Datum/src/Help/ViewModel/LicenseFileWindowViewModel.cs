/*
 * Loads a license file's text for display. RTF files are passed through a WinForms rich text box
 * to get their plain text, and other files are read as they are. A fallback title is used when
 * none is given.
 */
using System.IO;
using System.Windows.Forms;
using Welsaro.Components.MVVM;

namespace Datum.Help.ViewModel
{
    public class LicenseFileWindowViewModel : ViewModelBase
    {
        public string LicenseFileText { get; private set; }

        public LicenseFileWindowViewModel(string filePath, string windowTitle)
        {
            if (string.IsNullOrEmpty(windowTitle))
                windowTitle = "License Information";

            DisplayName = windowTitle;

            // The extension check is case-sensitive, so a file ending in ".RTF" is read as raw
            // text.
            LicenseFileText = Path.GetExtension(filePath) == ".rtf" ? ConvertToText(filePath) : GetLicenseFileText(filePath);
        }

        public static string ConvertToText(string rtf)
        {
            using (RichTextBox rxBox = new RichTextBox { Rtf = File.ReadAllText(rtf) })
                return rxBox.Text;
        }

        private static string GetLicenseFileText(string filePath)
        {
            return File.ReadAllText(filePath);
        }
    }
}
