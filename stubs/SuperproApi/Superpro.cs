// Stand-in for the SuperPro licence key API and the key behind it (no key can be had here).
// It finds no key unless a test's own call attaches one with AttachKey.
using System.Collections.Generic;

namespace LibDongle.SuperproApi
{
    public class Superpro
    {
        public const int SPRO_APIPACKET_SIZE = 1028;

        private const int Success = 0;
        private const int InvalidPacket = 1;
        private const int UnitNotFound = 3;

        private static readonly List<(ushort DeveloperId, Dictionary<ushort, ushort> Cells)> AttachedKeys = new();

        private bool formatted;
        private bool initialized;
        private ushort developerId;
        private int unitIndex = -1;
        private int status = UnitNotFound;

        public static void AttachKey(ushort developerId, Dictionary<ushort, ushort> cells)
        {
            lock (AttachedKeys) AttachedKeys.Add((developerId, cells));
        }

        public static void DetachAllKeys()
        {
            lock (AttachedKeys) AttachedKeys.Clear();
        }

        public int RNBOsproFormatPacket(int packetSize)
        {
            formatted = packetSize == SPRO_APIPACKET_SIZE;
            return status = formatted ? Success : InvalidPacket;
        }

        public int RNBOsproInitialize()
        {
            initialized = formatted;
            return status = initialized ? Success : InvalidPacket;
        }

        /// <summary>
        /// The server name is ignored here and the call only echoes the initialization state; the
        /// real SuperPro call selects the standalone or network key server for later unit searches.
        /// </summary>
        public int RNBOsproSetContactServer(string serverName)
        {
            return status = initialized ? Success : InvalidPacket;
        }

        public int RNBOsproFindFirstUnit(ushort developerId)
        {
            this.developerId = developerId;
            unitIndex = -1;
            return RNBOsproFindNextUnit();
        }

        public int RNBOsproFindNextUnit()
        {
            if (!initialized) return status = InvalidPacket;
            lock (AttachedKeys)
            {
                for (var i = unitIndex + 1; i < AttachedKeys.Count; i++)
                {
                    if (AttachedKeys[i].DeveloperId != developerId) continue;
                    unitIndex = i;
                    return status = Success;
                }
            }

            unitIndex = -1;
            return status = UnitNotFound;
        }

        public int RNBOsproGetFullStatus()
        {
            return status;
        }

        public int RNBOsproRead(ushort address, ref ushort data)
        {
            lock (AttachedKeys)
            {
                if (unitIndex < 0 || unitIndex >= AttachedKeys.Count) return UnitNotFound;
                // An address missing from the attached key's cell map reads as 0 in this stub,
                // while a real key returns whatever word that cell holds.
                data = AttachedKeys[unitIndex].Cells.TryGetValue(address, out var value) ? value : (ushort)0;
                return Success;
            }
        }
    }
}
