// Stand-in for wyUpdate, the updater program beside DrareVia.exe (not to be had): its settings file,
// wyUpdate.settings, names the newest version of DrareVia that the update would install.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WyUpdate
{
    static class Program
    {
        /// <summary>
        /// "-quickcheck -justcheck" exits with 2 when the settings name a version newer than
        /// DrareVia.exe's, else 0 (with -noerr, also when the check fails); without arguments it
        /// says it would install that version.
        /// </summary>
        static int Main(string[] args)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                var available = Version.Parse(File.ReadAllText(Path.Combine(folder, "wyUpdate.settings")).Trim());
                if (args.Contains("-quickcheck") && args.Contains("-justcheck"))
                {
                    var installed = AssemblyName.GetAssemblyName(Path.Combine(folder, "DrareVia.exe")).Version;
                    return available > installed ? 2 : 0;
                }

                Console.WriteLine($"wyUpdate would now install DrareVia {available} into {folder}.");
                return 0;
            }
            catch (Exception e) when (args.Contains("-noerr"))
            {
                Console.Error.WriteLine(e.Message);
                return 0;
            }
        }
    }
}
