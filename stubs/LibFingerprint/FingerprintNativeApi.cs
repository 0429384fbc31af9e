// Stand-in for the native fingerprint licence store (not available here). It holds no licence
// unless a test's own call adds one with AddLicense.
using System.Collections.Generic;
using LibLicenseHost;

namespace LibFingerprint
{
    public static class FingerprintNativeApi
    {
        private static readonly List<LicenseHostData> Licenses = new();

        public static void AddLicense(LicenseHostData license)
        {
            lock (Licenses) Licenses.Add(license);
        }

        public static void RemoveAllLicenses()
        {
            lock (Licenses) Licenses.Clear();
        }

        public static IEnumerable<LicenseHostData> ReadFingerprintLicenses()
        {
            lock (Licenses) return Licenses.ToArray();
        }
    }
}
