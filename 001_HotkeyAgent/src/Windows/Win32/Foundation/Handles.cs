/*
 * Typed wrappers for native window, hook and message values, used by the P/Invoke signatures in
 * Windows.Win32.PInvoke. Each one is a readonly struct around a single pointer-sized or 32-bit
 * field, so it crosses into native code with the same layout as the bare value.
 */
using System;

// Hand-written in place of the Microsoft.Windows.CsWin32 generated types the hotkey agent uses.
namespace Windows.Win32.Foundation
{
    internal readonly struct HWND : IEquatable<HWND>
    {
        internal readonly nint Value;

        internal HWND(nint value) => Value = value;

        /// <summary>
        /// The zero handle. Equality compares the wrapped value, so any HWND built from 0 equals
        /// Null.
        /// </summary>
        internal static HWND Null => default;

        public static bool operator ==(HWND left, HWND right) => left.Value == right.Value;

        public static bool operator !=(HWND left, HWND right) => !(left == right);

        public bool Equals(HWND other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is HWND other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();
    }

    internal readonly struct HHOOK
    {
        internal readonly nint Value;

        internal HHOOK(nint value) => Value = value;

        /// <summary>
        /// Explicit, so a raw value becomes a hook handle only where code asks for it, as PInvoke
        /// does with a SafeHandle's value.
        /// </summary>
        public static explicit operator HHOOK(nint value) => new(value);
    }

    internal readonly struct LRESULT
    {
        internal readonly nint Value;

        internal LRESULT(nint value) => Value = value;
    }

    internal readonly struct WPARAM
    {
        internal readonly nuint Value;

        internal WPARAM(nuint value) => Value = value;
    }

    internal readonly struct LPARAM
    {
        internal readonly nint Value;

        internal LPARAM(nint value) => Value = value;

        public static implicit operator nint(LPARAM value) => value.Value;

        public static implicit operator LPARAM(nint value) => new(value);
    }

    /// <summary>
    /// The 32-bit Win32 BOOL: any non-zero value is true.
    /// </summary>
    internal readonly struct BOOL
    {
        private readonly int _value;

        /// <summary>
        /// Always stores 1 or 0 for a managed bool, while the conversion back treats any non-zero
        /// native result as true.
        /// </summary>
        internal BOOL(bool value) => _value = value ? 1 : 0;

        public static implicit operator bool(BOOL value) => value._value != 0;

        public static implicit operator BOOL(bool value) => new(value);
    }
}
