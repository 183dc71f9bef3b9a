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
            Console.WriteLine(VersionInformation.ProductId());
            Console.WriteLine("{0} {1}", VersionInformation.ProductName(), VersionInformation.ProductVersion());
        }
    }
}
