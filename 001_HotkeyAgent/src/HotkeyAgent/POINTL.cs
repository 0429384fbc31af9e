/*
 * Holds a pair of 32-bit integer coordinates, x then y.
 */
namespace HotkeyAgent
{
    public struct POINTL
    {
        public int x;

        public int y;
    }
}
