/*
 * Mirrors the Win32 DISPLAY_DEVICE layout used by EnumDisplayDevices, with fixed-size inline
 * Unicode strings. Create sets cb to the marshalled size, which the call needs before it fills the
 * struct, and starts every string empty instead of null.
 */
using System.Runtime.InteropServices;

namespace Monitile.Core.Interop;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct DISPLAY_DEVICE
{
    public uint cb;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string DeviceName;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string DeviceString;

    public uint StateFlags;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string DeviceID;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string DeviceKey;

    public static DISPLAY_DEVICE Create() => new()
    {
        cb = (uint)Marshal.SizeOf<DISPLAY_DEVICE>(),
        DeviceName = string.Empty,
        DeviceString = string.Empty,
        DeviceID = string.Empty,
        DeviceKey = string.Empty,
    };
}
