/*
 * Lays out the Win32 DISPLAY_DEVICEW record field for field in sequential order, as an unmanaged
 * value type that EnumDisplayDevicesW can fill through a pointer; that call expects cb to be set
 * to the structure's size first. Text fields are held inline as fixed-length UTF-16 buffers of 32
 * or 128 chars. Each nested buffer type gives span, indexer, copy, comparison and string
 * conversion over its own storage. Reading text goes through ToString(), which stops at the first
 * null. Writing goes through the implicit conversions, which zero-fill whatever the input does not
 * cover.
 */
namespace Windows.Win32.Graphics.Gdi
{
    [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Sequential)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.2.46-beta+0e9cbfc7b9")]
    internal partial struct DISPLAY_DEVICEW
    {
        /// <summary>
        /// The size, in bytes, of the <c>DISPLAY_DEVICE</c> structure. This must be the same value as that found in the <c>cb</c> member of the <b>DISPLAY_DEVICE</b> structure.
        /// </summary>
        internal uint cb;

        /// <summary>
        /// A null-terminated string that specifies the adapter name (for example, "\\.\DISPLAY1") for which the function retrieves information, or the device name of the display device as attached to the desktop.
        /// </summary>
        internal __char_32 DeviceName;

        /// <summary>
        /// Inline 128-char buffer; read it with ToString() to drop trailing nulls. Its 256 bytes
        /// sit between DeviceName and StateFlags, so the whole struct takes 4 + 64 + 256 + 4 + 256
        /// + 256 = 840 bytes with no padding.
        /// </summary>
        internal __char_128 DeviceString;

        /// <summary>
        /// A set of bit flags that specify the attached state and other properties of the display device or adapter.
        /// </summary>
        internal uint StateFlags;

        /// <summary>
        /// A null-terminated string that specifies the plug-and-play identifier of the monitor being used, as provided by the monitor manufacturer. Like the monitor's hardware, this identifier is in read-only memory (ROM). The format of this string is
        /// <c>MONITOR\&lt;Manufacturer&gt;\&lt;Hardware&gt;\&lt;Model&gt;\&lt;Driver&gt;\&lt;Instance&gt;</c>
        /// </summary>
        internal __char_128 DeviceID;

        /// <summary>
        /// A null-terminated string that specifies the registry key for the device controlling the monitor. The functions AddMonitor, DeleteMonitor and EnumMonitorsW use this key for information about the corresponding monitor. The format of the registry key is:
        /// <c>\Registry\Machine\System\ControlSet001\Hardware Profiles\[GUID]\Display\[NodeID]\DeviceX</c>
        /// The format of the device instance string referenced in this key is:
        /// <c>Monitor\&lt;Manufacturer&gt;\&lt;HardwareID&gt;\&lt;Model&gt;\&lt;Driver&gt;\&lt;Instance&gt;.</c>
        /// </summary>
        internal __char_128 DeviceKey;

        /// <summary>
        /// Fixed 32-char UTF-16 buffer stored inline: 32 separate char fields in sequential order
        /// occupy 64 contiguous bytes, which is what lets AsSpan treat _0 as the start of a
        /// 32-element array. Being a value type, assigning or returning it copies all 32 chars.
        /// </summary>
        [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = global::System.Runtime.InteropServices.CharSet.Unicode)]
        internal struct __char_32
        {
            /// <summary>
            /// First element; every member below takes a ref or pointer to it as the buffer's base,
            /// so the fields must keep this order and count.
            /// </summary>
            internal char _0;
            internal char _1;
            internal char _2;
            internal char _3;
            internal char _4;
            internal char _5;
            internal char _6;
            internal char _7;
            internal char _8;
            internal char _9;
            internal char _10;
            internal char _11;
            internal char _12;
            internal char _13;
            internal char _14;
            internal char _15;
            internal char _16;
            internal char _17;
            internal char _18;
            internal char _19;
            internal char _20;
            internal char _21;
            internal char _22;
            internal char _23;
            internal char _24;
            internal char _25;
            internal char _26;
            internal char _27;
            internal char _28;
            internal char _29;
            internal char _30;
            internal char _31;

            /// <summary>
            /// The constant 32 is the slot count, not the string length; ToString(int) uses it as
            /// its upper bound.
            /// </summary>
            internal readonly int Length => 32;

            /// <summary>
            /// Returns a writable ref into this instance; the span bounds check makes any index
            /// outside 0..31 throw IndexOutOfRangeException.
            /// </summary>
            internal ref char this[int index] => ref AsSpan()[index];

            /// <summary>
            /// The span aliases the struct's own fields, so writes through it change this instance;
            /// when called on a temporary copy, the writes are lost with the copy.
            /// </summary>
            internal global::System.Span<char> AsSpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateSpan(ref _0, 32);

            /// <summary>
            /// Copies the first length chars with no null handling. Lengths above 32 throw; a
            /// negative length copies nothing; a target shorter than length throws
            /// IndexOutOfRangeException partway, after the earlier chars were already written.
            /// </summary>
            internal readonly unsafe void CopyTo(global::System.Span<char> target, int length = 32)
            {
                if (length > 32)
                {
                    throw new global::System.ArgumentOutOfRangeException(nameof(length));
                }

                // Pins the instance, which may live inside a heap object, so source stays valid
                // while the loop reads through it.
                fixed (char* source = &_0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        target[i] = source[i];
                    }
                }
            }

            /// <summary>
            /// Allocates exactly length chars, trailing nulls included; a negative length passes
            /// the first check and then fails at the array allocation with OverflowException.
            /// </summary>
            internal readonly char[] ToArray(int length = 32)
            {
                if (length > 32)
                {
                    throw new global::System.ArgumentOutOfRangeException(nameof(length));
                }

                char[] result = new char[length];
                CopyTo(result, length);
                return result;
            }

            /// <summary>
            /// Equal when the first min(value.Length, 32) chars match and every remaining slot is
            /// null. Example: a buffer holding "AB" equals "AB" and "AB\0" but not "ABC"; chars of
            /// value beyond index 31 are never looked at.
            /// </summary>
            internal readonly unsafe bool Equals(global::System.ReadOnlySpan<char> value)
            {
                fixed (char* source = &_0)
                {
                    int common = global::System.Math.Min(value.Length, 32);
                    for (int i = 0; i < common; i++)
                    {
                        if (source[i] != value[i])
                        {
                            return false;
                        }
                    }

                    for (int i = common; i < 32; i++)
                    {
                        if (source[i] != '\0')
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// A null string becomes an empty span, which equals only an all-null buffer.
            /// </summary>
            internal readonly bool Equals(string value) => Equals(global::System.MemoryExtensions.AsSpan(value));

            /// <summary>
            /// Returns exactly length chars starting at _0, keeping any embedded nulls; 0 gives an
            /// empty string.
            /// </summary>
            internal readonly unsafe string ToString(int length)
            {
                if (length < 0 || length > Length)
                {
                    throw new global::System.ArgumentOutOfRangeException(nameof(length), length, "Length must be between 0 and the fixed array length.");
                }

                fixed (char* source = &_0)
                {
                    return new string(source, 0, length);
                }
            }

            /// <summary>
            /// Scans for the first null and returns the chars before it; with no null in any of the
            /// 32 slots it returns all 32 chars.
            /// </summary>
            public override readonly unsafe string ToString()
            {
                int terminator;
                fixed (char* start = &_0)
                {
                    char* end = start + Length;
                    char* cursor = start;
                    while (cursor < end && *cursor != '\0')
                    {
                        cursor++;
                    }

                    // Pointer difference is a long; the checked cast would throw on overflow,
                    // though the scan bounds it to 0..32.
                    terminator = checked((int)(cursor - start));
                }

                return ToString(terminator);
            }

            /// <summary>
            /// A null string converts through an empty span to an all-null buffer.
            /// </summary>
            public static implicit operator __char_32(string value) => global::System.MemoryExtensions.AsSpan(value);

            /// <summary>
            /// Inputs longer than 32 chars make CopyTo throw ArgumentException. Because result
            /// starts zeroed, a shorter input leaves null padding after it; an input of exactly 32
            /// chars leaves no terminator, which ToString() handles by stopping at the end.
            /// </summary>
            public static implicit operator __char_32(global::System.ReadOnlySpan<char> value)
            {
                __char_32 result = default;
                value.CopyTo(result.AsSpan());
                return result;
            }
        }

        /// <summary>
        /// Same contract as __char_32 with 128 slots (256 bytes); used for DeviceString, DeviceID
        /// and DeviceKey.
        /// </summary>
        [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = global::System.Runtime.InteropServices.CharSet.Unicode)]
        internal struct __char_128
        {
            /// <summary>
            /// Base element for AsSpan and the pointer code below; the 128 fields must stay
            /// contiguous and in order.
            /// </summary>
            internal char _0;
            internal char _1;
            internal char _2;
            internal char _3;
            internal char _4;
            internal char _5;
            internal char _6;
            internal char _7;
            internal char _8;
            internal char _9;
            internal char _10;
            internal char _11;
            internal char _12;
            internal char _13;
            internal char _14;
            internal char _15;
            internal char _16;
            internal char _17;
            internal char _18;
            internal char _19;
            internal char _20;
            internal char _21;
            internal char _22;
            internal char _23;
            internal char _24;
            internal char _25;
            internal char _26;
            internal char _27;
            internal char _28;
            internal char _29;
            internal char _30;
            internal char _31;
            internal char _32;
            internal char _33;
            internal char _34;
            internal char _35;
            internal char _36;
            internal char _37;
            internal char _38;
            internal char _39;
            internal char _40;
            internal char _41;
            internal char _42;
            internal char _43;
            internal char _44;
            internal char _45;
            internal char _46;
            internal char _47;
            internal char _48;
            internal char _49;
            internal char _50;
            internal char _51;
            internal char _52;
            internal char _53;
            internal char _54;
            internal char _55;
            internal char _56;
            internal char _57;
            internal char _58;
            internal char _59;
            internal char _60;
            internal char _61;
            internal char _62;
            internal char _63;
            internal char _64;
            internal char _65;
            internal char _66;
            internal char _67;
            internal char _68;
            internal char _69;
            internal char _70;
            internal char _71;
            internal char _72;
            internal char _73;
            internal char _74;
            internal char _75;
            internal char _76;
            internal char _77;
            internal char _78;
            internal char _79;
            internal char _80;
            internal char _81;
            internal char _82;
            internal char _83;
            internal char _84;
            internal char _85;
            internal char _86;
            internal char _87;
            internal char _88;
            internal char _89;
            internal char _90;
            internal char _91;
            internal char _92;
            internal char _93;
            internal char _94;
            internal char _95;
            internal char _96;
            internal char _97;
            internal char _98;
            internal char _99;
            internal char _100;
            internal char _101;
            internal char _102;
            internal char _103;
            internal char _104;
            internal char _105;
            internal char _106;
            internal char _107;
            internal char _108;
            internal char _109;
            internal char _110;
            internal char _111;
            internal char _112;
            internal char _113;
            internal char _114;
            internal char _115;
            internal char _116;
            internal char _117;
            internal char _118;
            internal char _119;
            internal char _120;
            internal char _121;
            internal char _122;
            internal char _123;
            internal char _124;
            internal char _125;
            internal char _126;
            internal char _127;

            internal readonly int Length => 128;

            /// <summary>
            /// Indexes 0..127 are valid; anything else throws from the span bounds check.
            /// </summary>
            internal ref char this[int index] => ref AsSpan()[index];

            /// <summary>
            /// Writable span over this instance's own storage, not a copy.
            /// </summary>
            internal global::System.Span<char> AsSpan() => global::System.Runtime.InteropServices.MemoryMarshal.CreateSpan(ref _0, 128);

            /// <summary>
            /// Copies raw chars without stopping at nulls; a length above 128 throws, a negative
            /// one copies nothing.
            /// </summary>
            internal readonly unsafe void CopyTo(global::System.Span<char> target, int length = 128)
            {
                if (length > 128)
                {
                    throw new global::System.ArgumentOutOfRangeException(nameof(length));
                }

                fixed (char* source = &_0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        target[i] = source[i];
                    }
                }
            }

            /// <summary>
            /// Allocates length chars, trailing nulls included, so ToArray() with no argument gives
            /// 128 elements.
            /// </summary>
            internal readonly char[] ToArray(int length = 128)
            {
                if (length > 128)
                {
                    throw new global::System.ArgumentOutOfRangeException(nameof(length));
                }

                char[] result = new char[length];
                CopyTo(result, length);
                return result;
            }

            /// <summary>
            /// Example: for a value of length 5, indexes 0..4 must match and 5..127 must all be
            /// null; a 130-char value is compared only on its first 128 chars.
            /// </summary>
            internal readonly unsafe bool Equals(global::System.ReadOnlySpan<char> value)
            {
                fixed (char* source = &_0)
                {
                    int common = global::System.Math.Min(value.Length, 128);
                    for (int i = 0; i < common; i++)
                    {
                        if (source[i] != value[i])
                        {
                            return false;
                        }
                    }

                    for (int i = common; i < 128; i++)
                    {
                        if (source[i] != '\0')
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            internal readonly bool Equals(string value) => Equals(global::System.MemoryExtensions.AsSpan(value));

            /// <summary>
            /// Unlike ToString(), this does not stop at a null; ToString(128) returns every slot,
            /// nulls included.
            /// </summary>
            internal readonly unsafe string ToString(int length)
            {
                if (length < 0 || length > Length)
                {
                    throw new global::System.ArgumentOutOfRangeException(nameof(length), length, "Length must be between 0 and the fixed array length.");
                }

                fixed (char* source = &_0)
                {
                    return new string(source, 0, length);
                }
            }

            /// <summary>
            /// Stops at the first null, so a buffer filled from a 10-char string returns those 10
            /// chars.
            /// </summary>
            public override readonly unsafe string ToString()
            {
                int terminator;
                fixed (char* start = &_0)
                {
                    char* end = start + Length;
                    char* cursor = start;
                    while (cursor < end && *cursor != '\0')
                    {
                        cursor++;
                    }

                    terminator = checked((int)(cursor - start));
                }

                return ToString(terminator);
            }

            public static implicit operator __char_128(string value) => global::System.MemoryExtensions.AsSpan(value);

            /// <summary>
            /// Inputs over 128 chars throw ArgumentException from CopyTo; shorter inputs are
            /// followed by the zeroed slots left by default.
            /// </summary>
            public static implicit operator __char_128(global::System.ReadOnlySpan<char> value)
            {
                __char_128 result = default;
                value.CopyTo(result.AsSpan());
                return result;
            }
        }
    }
}
