/*
 * Builds a text fingerprint of a workspace: one pipe-separated line per monitor, a '#' marker,
 * then one line per window with its match key, launch settings, placement, hint, title and
 * restorable flag. Lines follow collection order, so reordering monitors or windows changes the
 * result.
 */
using System.Text;
using Monitile.Core.Models;

namespace Monitile.Core.Services;

public static class WorkspaceSignature
{
    public static string Compute(Workspace ws)
    {
        var sb = new StringBuilder(256);
        foreach (var m in ws.Monitors)
        {
            sb.Append(m.StableId).Append('|')
              .Append(m.DeviceName).Append('|')
              .Append(Rect(m.BoundsVirtual)).Append('|')
              .Append(Rect(m.WorkAreaVirtual)).Append('|')
              .Append(m.Dpi).Append('|')
              .Append(m.IsPrimary ? '1' : '0').Append('\n');
        }
        // Marks where monitor lines end and window lines begin.
        sb.Append('#');
        foreach (var w in ws.Windows)
        {
            sb.Append(w.MatchKey.ExePath).Append('|')
              .Append(w.MatchKey.ExeName).Append('|')
              .Append(w.MatchKey.WindowClass).Append('|')
              .Append(w.MatchKey.Aumid).Append('|')
              .Append(w.Launch.Type).Append('|')
              .Append(w.Launch.ExePath).Append('|')
              .Append(w.Launch.Args).Append('|')
              .Append(w.Launch.Aumid).Append('|')
              .Append(w.Launch.WorkingDir).Append('|')
              .Append(w.Placement.MonitorStableId).Append('|')
              .Append(w.Placement.State).Append('|')
              .Append(Rect(w.Placement.NormalRectInMonitor)).Append('|')
              .Append(w.Placement.DpiAtCapture).Append('|')
              .Append(w.InstanceHint).Append('|')
              .Append(w.Title).Append('|')
              .Append(w.Restorable ? '1' : '0').Append('\n');
        }
        return sb.ToString();

    }

    /// <summary>
    /// Edges are joined by commas, e.g. 0, 0, 1920, 1080 gives "0,0,1920,1080".
    /// </summary>
    private static string Rect(RectModel r) => $"{r.Left},{r.Top},{r.Right},{r.Bottom}";
}
