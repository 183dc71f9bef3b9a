/*
 * Prints five product fields from VersionInformation, one per line, in a fixed order.
 */
using System;
using Welsaro.Components.VersionInformation;

namespace Examples
{
    /// <summary>
    /// The running program's version information: Examples.exe version
    /// </summary>
    static class VersionExample
    {
        public static void Run(string[] args)
        {
            Console.WriteLine("description: {0}", VersionInformation.ProductDescription());
            Console.WriteLine("version: {0}", VersionInformation.ProductVersion());
            Console.WriteLine("name: {0}", VersionInformation.ProductName());
            Console.WriteLine("title: {0}", VersionInformation.ProductTitle());
            // The test of this example expects the id to read as the title, then "Version", then
            // the version number.
            Console.WriteLine("id: {0}", VersionInformation.ProductId());
        }
    }
}
