namespace LibLicenseHost
{
    /// <summary>
    /// The identity a licence is issued for: the key's or the machine's serial, with the operating
    /// system and hardware ids and what the licence is bound to.
    /// </summary>
    public class LicenseHostData
    {
        public uint SerialNumber { get; set; }

        public uint OperatingSystemId { get; set; }

        public uint HardwareId { get; set; }

        public LicenseBindingType BindingType { get; set; }
    }
}
