/*
 * Win32 POINT, two ints in order, used inside WINDOWPLACEMENT.
 */
using System.Runtime.InteropServices;

namespace Monitile.Core.Interop;

[StructLayout(LayoutKind.Sequential)]
internal struct POINT
{
    public int X;
    public int Y;
}
