/*
 * Runs a licence check and then a version check, using a default for each argument left out. A
 * TsLicense built from the file and signature prints its display text and CheckLicense result.
 * Then each version is tested against one licensed version with ValidateVersion.
 */
using System;
using System.Linq;
using MitaRel.Common.Helpers;
using MitaRel.Common.Helpers.License;

namespace MitaRelExample
{
    /// <summary>
    /// Checks a licence file and validates product versions against a licensed version.
    /// Usage: MitaRelExample.exe [licenseFile signatureBase64] [licensedVersion version...]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string licenseFile = args.Length > 0 ? args[0] : "sample-license.xml";
            string signature = args.Length > 1 ? args[1] : Convert.ToBase64String(new byte[128]);

            try
            {
                var license = new TsLicense(licenseFile, signature);
                Console.WriteLine("Licence accepted: {0}", license.GetDisplayStr(false));
                // A null result from CheckLicense is printed as OK.
                Console.WriteLine("Licence check: {0}", license.CheckLicense() ?? "OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Licence refused: {0}", TsExceptionHelpers.GetExceptionMessages(ex));
            }

            var licensed = new TaLicense_ProductVersion { AsString = args.Length > 2 ? args[2] : "2.1" };
            string[] versions = args.Length > 3 ? args.Skip(3).ToArray() : new[] { "1.9.7", "2.1.9", "2.2.0" };
            // Each version is tried in its own try block, so a refused or unparsable version is
            // reported and the loop moves on.
            foreach (string version in versions)
            {
                try
                {
                    licensed.ValidateVersion(new Version(version));
                    Console.WriteLine("Version {0} is licensed by {1}", version, licensed.AsString);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Version {0}: {1}", version, ex.Message);
                }
            }
            // The exit code is 0 even when the licence or a version is refused.
            return 0;
        }
    }
}
