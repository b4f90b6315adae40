// Stand-in for Syncfusion.Licensing (SyncfusionLicenseProvider): no key is valid here, so every key is refused and the app runs unlicensed.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>True once the app has offered a key and it was refused (every key is).</summary>
        public static bool RunsUnlicensed { get; private set; }

        /// <summary>How many keys were offered and refused.</summary>
        public static int RefusedCount { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RunsUnlicensed = true;
            RefusedCount++;
            Console.Error.WriteLine("Syncfusion licence refused: running unlicensed");
        }
    }
}
