namespace Monitile.Core.Models;

/// <summary>Monitor al momento della cattura, in coordinate virtual.</summary>
public sealed class MonitorInfoModel
{
    public string DeviceName { get; set; } = string.Empty;

    /// <summary>Id del monitor che sopravvive a riavvii e riordini (vedi MonitorService).</summary>
    public string StableId { get; set; } = string.Empty;

    public RectModel BoundsVirtual { get; set; } = new();
    public RectModel WorkAreaVirtual { get; set; } = new();
    public int Dpi { get; set; }
    public bool IsPrimary { get; set; }
}
