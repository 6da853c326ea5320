using System.Runtime.InteropServices;

namespace Monitile.Core.Interop;

[StructLayout(LayoutKind.Sequential)]
internal struct WINDOWPLACEMENT
{
    public uint Length;
    public uint Flags;
    public uint ShowCmd;
    public POINT MinPosition;
    public POINT MaxPosition;

    /// <summary>Restore rect, in coordinate workspace (area di lavoro del monitor).</summary>
    public RECT NormalPosition;

    public static WINDOWPLACEMENT Create() => new() { Length = (uint)Marshal.SizeOf<WINDOWPLACEMENT>() };
}
