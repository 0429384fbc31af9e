/*
 * Maps the hardware id of the first attached dongle through a fixed table to a server type,
 * falling back to Unknown for ids outside it.
 */
using System.Linq;

namespace LibDongle
{
    public abstract class BrasarixServer
    {
        public static ServerType GetServerType()
        {
            var reader = new DongleReader();

            var dongles = reader.ReadDongles();
            // Enumeration is lazy, so units after the first match are never read; with no match
            // the default 0 gives Unknown.
            var hardwareType = dongles.Select(x => x.HardwareId).FirstOrDefault(x => x != 0 && x != 0xFFFF);
            return hardwareType switch
            {
                0 or 6 or 7 or 8 or 9 or 10 or 11 => ServerType.Unknown,
                12 or 1 => ServerType.PX1,
                22 or 2 => ServerType.PX2,
                3 => ServerType.PXM,
                4 => ServerType.PX4,
                42 => ServerType.PX42,
                5 => ServerType.PXZ,
                _ => ServerType.Unknown
            };
        }
    }
}
