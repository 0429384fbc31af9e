/*
 * Names the server kinds; Unknown, the first member, is the default value.
 */
namespace LibDongle
{
    public enum ServerType
    {
        Unknown,
        PX1,
        PX2,
        PXM,
        PX4,
        PX42,
        PXZ,
    }
}
