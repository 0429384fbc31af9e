/*
 * Copies a dongle's serial, operating system and hardware ids into license host data, always
 * marking the binding as by dongle.
 */
using LibLicenseHost;

namespace LibDongle
{
    public static class DongleLicenseHostData
    {
        public static LicenseHostData FromDongle(DongleData dongle)
        {
            return new LicenseHostData
            {
                SerialNumber = dongle.SerialNumber,
                OperatingSystemId = dongle.OperatingSystemId,
                HardwareId = dongle.HardwareId,
                BindingType = LicenseBindingType.ByDongle,
            };
        }
    }
}
