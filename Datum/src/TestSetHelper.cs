using System.Xml;

namespace Datum
{
    public static class TestSetHelper
    {
        /// <summary>
        /// The test set's first TaskList element, or null when it has none.
        /// </summary>
        public static XmlNode GetFirstTaskListNode(XmlDocument doc)
        {
            return doc.GetElementsByTagName("TaskList")[0];
        }
    }
}
