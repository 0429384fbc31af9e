/*
 * Marks a property with the dongle memory address that DongleReader reads its value from.
 */
using System;

namespace LibDongle
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DongleAddressAttribute : Attribute
    {
        public DongleAddressAttribute(ushort address)
        {
            Address = address;
        }

        public ushort Address { get; }
    }
}
