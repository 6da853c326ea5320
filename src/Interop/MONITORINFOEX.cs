/*
 * Win32 MONITORINFOEX for GetMonitorInfo. Create sets Size to the marshalled size so the call
 * fills the extended form, including Device.
 */
using System.Runtime.InteropServices;

namespace Monitile.Core.Interop;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct MONITORINFOEX
{
    public uint Size;
    public RECT Monitor;
    public RECT Work;
    public uint Flags;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string Device;

    public static MONITORINFOEX Create() =>
        new() { Size = (uint)Marshal.SizeOf<MONITORINFOEX>(), Device = string.Empty };
}
