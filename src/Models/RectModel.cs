/*
 * A pixel rectangle that is serialized into workspace files. Only the four edges reach JSON,
 * because the derived members are JsonIgnore. The centres use integer division, so Left 0 and
 * Right 5 give CenterX 0 + 5/2 = 2.
 */
using System.Text.Json.Serialization;

namespace Monitile.Core.Models;

/// <summary>Rettangolo in pixel (Right e Bottom esclusi, come il RECT di Win32).</summary>
public sealed class RectModel
{
    public RectModel() { }

    public RectModel(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public int Left { get; set; }
    public int Top { get; set; }
    public int Right { get; set; }
    public int Bottom { get; set; }

    [JsonIgnore] public int Width => Right - Left;
    [JsonIgnore] public int Height => Bottom - Top;
    [JsonIgnore] public int CenterX => Left + Width / 2;
    [JsonIgnore] public int CenterY => Top + Height / 2;

    public RectModel Clone() => new(Left, Top, Right, Bottom);
}
