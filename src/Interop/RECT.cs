/*
 * Win32 RECT in field order for marshalling. Width and Height subtract the edges, and ToModel
 * copies the four edges into the serializable RectModel.
 */
using System.Runtime.InteropServices;
using Monitile.Core.Models;

namespace Monitile.Core.Interop;

[StructLayout(LayoutKind.Sequential)]
internal struct RECT
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;

    public readonly int Width => Right - Left;
    public readonly int Height => Bottom - Top;

    public readonly RectModel ToModel() => new(Left, Top, Right, Bottom);
}
