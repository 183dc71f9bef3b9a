using System.IO;
using System.Xml.Linq;

namespace Datum.Classes.Utilities
{
    public static class FileUtils
    {
        /// <summary>
        /// Saves the document at the path, creating its folder when it is missing.
        /// </summary>
        public static void SaveToDatumFolder(XDocument doc, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            doc.Save(path);
        }
    }
}
