/*
 * Says what a licence is tied to: the key or the machine's fingerprint.
 */
namespace LibLicenseHost
{
    public enum LicenseBindingType
    {
        ByDongle,
        ByFingerprint,
    }
}
