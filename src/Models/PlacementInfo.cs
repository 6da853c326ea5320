namespace Monitile.Core.Models;

public sealed class PlacementInfo
{
    public string MonitorStableId { get; set; } = string.Empty;
    public WindowStateKind State { get; set; }

    /// <summary>Rect del restore placement, relativo all'angolo in alto a sinistra del monitor.</summary>
    public RectModel NormalRectInMonitor { get; set; } = new();

    public int DpiAtCapture { get; set; }
}
