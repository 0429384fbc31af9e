/*
 * Enumerates attached dongles through the Superpro API, building one DongleData per unit by
 * reading, for each property carrying DongleAddressAttribute, the word at that address. The
 * constructor prepares the API packet and selects standalone contact before any read; ReadDongles
 * then walks units with find-first and find-next calls on that shared instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LibDongle.SuperproApi;

namespace LibDongle
{
    public class DongleReader
    {
        private readonly Superpro superPro;

        public DongleReader()
        {
            superPro = new Superpro();
            superPro.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);
            superPro.RNBOsproInitialize();
            superPro.RNBOsproSetContactServer("RNBO_STANDALONE");
        }

        public IEnumerable<DongleData> ReadDongles()
        {
            // Each new enumeration restarts the scan at the first unit.
            superPro.RNBOsproFindFirstUnit(40668);

            while (superPro.RNBOsproGetFullStatus() == 0)
            {
                var dongle = new DongleData();

                foreach (var property in GetPropertiesWithAttributeFromClass<DongleData, DongleAddressAttribute>())
                {
                    var dongleAddressAttribute = GetSingleAttributeFromProperty<DongleAddressAttribute>(property);
                    property.SetValue(dongle, ReadDongleAddress(superPro, dongleAddressAttribute.Address));
                }

                // A serial number of 0 ends enumeration even while the status call still reports
                // 0.
                if (dongle.SerialNumber == 0)
                {
                    yield break;
                }

                yield return dongle;
                // Runs only when the caller asks for the next item, so stopping early leaves later
                // units unread.
                superPro.RNBOsproFindNextUnit();
            }
        }

        private IEnumerable<PropertyInfo> GetPropertiesWithAttributeFromClass<TObject, TAttribute>()
        {
            return typeof(TObject).GetProperties().Where(prop => prop.IsDefined(typeof(TAttribute), false));
        }

        private TAttribute GetSingleAttributeFromProperty<TAttribute>(PropertyInfo propertyInfo)
        {
            return (TAttribute)propertyInfo.GetCustomAttributes(typeof(TAttribute), false).Single();
        }

        private ushort ReadDongleAddress(Superpro superPro, ushort address)
        {
            var result = (ushort)0;
            superPro.RNBOsproRead(address, ref result);
            return result;
        }
    }
}
