/*
 * Writes a licence through one Core, then reads it through a second Core that is given only the
 * same path, so every printed value comes from what ReadLicenceFile loads. The exit code is 2 for
 * a wrong argument count, 1 when reading fails and 0 otherwise.
 */
using System;
using SE_Security;

namespace LicenceExample
{
    // Writes an enhanced licence file for this machine to the path given on the command line,
    // reads it back and prints what it read.
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: LicenceExample.exe LICENCE-FILE");
                return 2;
            }
            var writer = new Core { LicenceFilePath = args[0] };
            // The two expiry dates are six months and one year after DateTime.Today, which carries
            // a midnight time part.
            writer.SetLicenceExpiryDate(DateTime.Today.AddMonths(6), Core.LicenceType.SchemeEngineer);
            writer.SetLicenceExpiryDate(DateTime.Today.AddYears(1), Core.LicenceType.CVI);
            writer.GrantSEModuleLicence(Core.SEModuleType.GIS, true);
            writer.GrantSEModuleLicence(Core.SEModuleType.Reports, true);
            writer.CreateEnhancedLicenceFile();

            var reader = new Core { LicenceFilePath = args[0] };
            // When reading fails, nothing is printed and the caller gets exit code 1.
            if (!reader.ReadLicenceFile()) return 1;
            Console.WriteLine("Old licence file: " + reader.IsOldLicenceFile);
            Console.WriteLine("Creation date:    " + reader.CreationDate);
            Console.WriteLine("Processor ID:     " + reader.ProcessorID);
            // Every member except None is printed, including licence types this run never set, so
            // their lines show whatever GetLicenceExpiryDate gives for them.
            foreach (Core.LicenceType type in Enum.GetValues(typeof(Core.LicenceType)))
            {
                if (type != Core.LicenceType.None)
                    Console.WriteLine("Expires " + type + ": " + reader.GetLicenceExpiryDate(type).ToShortDateString());
            }
            foreach (Core.SEModuleType module in Enum.GetValues(typeof(Core.SEModuleType)))
            {
                if (module != Core.SEModuleType.None)
                    Console.WriteLine("Module " + module + ": " + reader.HaveSEModuleLicence(module));
            }
            return 0;
        }
    }
}
