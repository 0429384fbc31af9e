/*
 * Holds three words read from a dongle; DongleReader fills each attributed property by reflection,
 * which is why the setters can stay private.
 */
namespace LibDongle
{
    public class DongleData
    {
        [DongleAddress((ushort)16)]
        public ushort SerialNumber { get; private set; }

        [DongleAddress((ushort)54)]
        public ushort OperatingSystemId { get; private set; }

        [DongleAddress((ushort)55)]
        public ushort HardwareId { get; private set; }

        public override string ToString()
        {
            return SerialNumber.ToString();
        }
    }
}
