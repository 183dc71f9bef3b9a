/*
 * Parses project records from XML attributes into plain field containers, and defines a small
 * test-set descriptor. ProjectInfo reads IDs, names and status directly and parses three optional
 * dates with en-US rules. An empty date attribute leaves its field at the default value, while a
 * malformed one is logged and recorded. Any failure is logged and rethrown as an ArgumentException
 * naming the project and owner, wrapping the original exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Welsaro.Datum.Utils;

namespace Datum.Project
{
    /// <summary>
    /// Named test set with flags for whether it is a default for lab, field or mobile use; all
    /// three flags start false.
    /// </summary>
    public class TestSetInfo
    {
        public Guid ID;
        public string Name;
        public bool DefaultLab = false;
        public bool DefaultField = false;
        public bool DefaultMobile = false;

        public TestSetInfo(Guid id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Container for Project information.
    /// </summary>
    public class ProjectInfo
    {
        public Guid ID;
        public string Name;
        public Guid OwnerID;
        public string OwnerName;
        public string Status;

        public DateTime DateCreated;
        public DateTime DateActive;
        public DateTime DateCompleted;

        public ProjectInfo(XmlElement projectElement)
        {
            // A null element is rejected before the try block, so it surfaces as a plain
            // ArgumentException rather than the wrapped one.
            if (projectElement == null)
                throw new ArgumentException("Invalid Project XML element", "projectElement");

            List<string> parseFailList = new List<string>(3);

            try
            {
                // Dates are parsed as en-US, whatever the calling thread's culture.
                CultureInfo enUS = CultureInfo.GetCultureInfo("en-US");
                // new Guid throws when the attribute is absent, because GetAttribute then returns
                // an empty string, or when it is malformed; either case goes to the catch below.
                this.ID = new Guid(projectElement.GetAttribute("id"));
                this.Name = projectElement.GetAttribute("name");
                this.OwnerID = new Guid(projectElement.GetAttribute("ownerID"));
                this.OwnerName = projectElement.GetAttribute("ownerName");
                this.Status = projectElement.GetAttribute("status");

                string sDateCreated = projectElement.GetAttribute("dateCreated");
                string sDateActive = projectElement.GetAttribute("dateActive");
                string sDateCompleted = projectElement.GetAttribute("dateCompleted");

                // A day-first value with a day above 12 does not parse under en-US month-first
                // order. It is logged and recorded, and the remaining dates are still tried.
                if (!string.IsNullOrEmpty(sDateCreated) && !DateTime.TryParse(sDateCreated, enUS, DateTimeStyles.None, out DateCreated))
                {
                    DebugConsole.WriteLine(GetType(), LogLevel.Log, string.Format("Failed to parse project creation date: {0}", sDateCreated));
                    parseFailList.Add("dateCreated");
                }

                if (!string.IsNullOrEmpty(sDateActive) && !DateTime.TryParse(sDateActive, enUS, DateTimeStyles.None, out DateActive))
                {
                    DebugConsole.WriteLine(GetType(), LogLevel.Log, string.Format("Failed to parse project active date: {0}", sDateActive));
                    parseFailList.Add("dateActive");
                }

                if (!string.IsNullOrEmpty(sDateCompleted) && !DateTime.TryParse(sDateCompleted, enUS, DateTimeStyles.None, out DateCompleted))
                {
                    DebugConsole.WriteLine(GetType(), LogLevel.Log, string.Format("Failed to parse project complete date: {0}", sDateCompleted));
                    parseFailList.Add("dateCompleted");
                }

                // All three dates are checked before this single throw, so every bad date has
                // already been logged once.
                if (parseFailList.Count > 0)
                    throw new Exception("Date parse exception");
            }
            catch (Exception exc)
            {
                // Name is still unset if the failure came from the id GUID, so a placeholder
                // stands in for it in both messages.
                DebugConsole.WriteLine(GetType(), LogLevel.Error, string.Format("ProjectInfo()-Exception loading project: {0}, {1}", string.IsNullOrEmpty(Name) ? "Project name ERROR" : Name, exc));
                throw new ArgumentException(string.Format("Project \"{0}\" failed to load properly. Please contact the project owner: {1} and check the application log file for the specific error.", string.IsNullOrEmpty(Name) ? "Project name ERROR" : Name, string.IsNullOrEmpty(OwnerName) ? "Owner name EEROR" : OwnerName), exc);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
