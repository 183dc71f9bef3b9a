/*
 * Reads identity details of the executable that started the process, not of the assembly holding
 * this class. Name and version come from that assembly's name, description and title from its
 * assembly attributes. ProductId joins the title and version into one label.
 */
using System;
using System.Reflection;

namespace Welsaro.Components.VersionInformation
{
    public class VersionInformation
    {

        static public string ProductDescription()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            Type AttType = typeof(AssemblyDescriptionAttribute);
            // The false argument skips inherited attributes; if the attribute is absent, an empty
            // string is returned instead.
            Object[] AttArray = entryAssembly.GetCustomAttributes(AttType, false);
            if (AttArray.Length != 0)
            {
                AssemblyDescriptionAttribute myAttribute;
                myAttribute = (AssemblyDescriptionAttribute)AttArray[0];
                return (myAttribute.Description);
            }
            return ("");
        }

        static public string ProductVersion()

        {
            return (Assembly.GetEntryAssembly().GetName().Version.ToString());
        }

        static public string ProductName()

        {
            return (Assembly.GetEntryAssembly().GetName().Name);
        }

        static public string ProductTitle()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            Type AttType = typeof(AssemblyTitleAttribute);
            Object[] AttArray = entryAssembly.GetCustomAttributes(AttType, false);
            if (AttArray.Length != 0)
            {
                AssemblyTitleAttribute myAttribute;
                myAttribute = (AssemblyTitleAttribute)AttArray[0];
                return (myAttribute.Title);
            }
            return ("");
        }


        static public string ProductId()
        {
            return (ProductTitle() + " Version " + ProductVersion());
        }
    }
}
