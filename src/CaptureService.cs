using System;
using System.Collections.Generic;
using System.IO;
using Monitile.Core.Models;

namespace Monitile.Core.Services;

/// <summary>Compone il modello Workspace dalle finestre live (usato da tracker e editor).</summary>
public sealed class CaptureService
{
    private readonly WindowEnumerator _enumerator;
    private readonly MonitorService _monitors;

    public CaptureService(WindowEnumerator enumerator, MonitorService monitors)
    {
        _enumerator = enumerator;
        _monitors = monitors;
    }

    /// <summary>Nuovo workspace da cattura corrente (null settings = default).</summary>
    public Workspace CaptureNew(string name, AppSettings? settings = null)
    {
        // Id is a 32-char hex Guid with no dashes, which always passes IsValidWorkspaceId.
        var ws = new Workspace
        {
            Id = Guid.NewGuid().ToString("N"),
            Name = name,
            CreatedUtc = DateTimeOffset.UtcNow,
            UpdatedUtc = DateTimeOffset.UtcNow,
        };
        PopulateFromCurrentState(ws, settings);
        return ws;
    }

    /// <summary>Ricattura in-place lo stato corrente (pulsante "Aggiorna stato").</summary>
    public void Recapture(Workspace ws, AppSettings? settings = null)
    {
        // Both lists are cleared before repopulating so entries from the previous capture do not
        // survive; Id, Name and CreatedUtc are kept.
        ws.Monitors.Clear();
        ws.Windows.Clear();
        PopulateFromCurrentState(ws, settings);
        ws.UpdatedUtc = DateTimeOffset.UtcNow;
    }

    /// <remarks>
    /// AUMID preferito sul path EXE (vedi BuildLaunch). Geometrie in coordinate relative al
    /// monitor al momento della cattura.
    /// </remarks>
    private void PopulateFromCurrentState(Workspace ws, AppSettings? settings)
    {
        // The monitor list is stored as captured; each window's MonitorStableId must refer to one
        // of these entries.
        var monitors = _monitors.GetMonitors();
        ws.Monitors = monitors;

        var live = _enumerator.Enumerate(settings);
        var instanceByExe = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var now = DateTimeOffset.UtcNow;

        foreach (var w in live)
        {
            var monitor = FindMonitorForRect(w.NormalRectVirtual, monitors);
            // Only happens with zero monitors, since FindMonitorForRect otherwise always returns
            // the nearest one.
            if (monitor is null) continue;   // nessun monitor disponibile

            // InstanceHint counts previous windows of the same exe, case-insensitive, in
            // enumeration order: the first gets 0, the second 1, and so on.
            instanceByExe.TryGetValue(w.ExeName, out var seen);
            instanceByExe[w.ExeName] = seen + 1;

            // Stored relative to the monitor's top-left so it can be moved onto a monitor at a
            // different virtual position.
            var rel = MonitorService.ToMonitorRelative(w.NormalRectVirtual, monitor);
            var (launch, restorable) = BuildLaunch(w);

            ws.Windows.Add(new WindowEntry
            {
                MatchKey = new WindowMatchKey
                {
                    ExePath = w.ExePath,
                    ExeName = w.ExeName,
                    WindowClass = w.ClassName,
                    Aumid = w.Aumid,
                },
                Launch = launch,
                Placement = new PlacementInfo
                {
                    MonitorStableId = monitor.StableId,
                    State = w.State,
                    NormalRectInMonitor = rel,
                    DpiAtCapture = monitor.Dpi,
                },
                InstanceHint = seen,
                Title = w.Title,
                LastSeenUtc = now,
                Restorable = restorable,
            });
        }
    }

    /// <summary>AUMID preferito (app UWP/Store), NON l'EXE (Calcolatrice = stub che esce). Fallback EXE.</summary>
    private static (LaunchInfo Info, bool Restorable) BuildLaunch(LiveWindow w)
    {
        if (!string.IsNullOrEmpty(w.Aumid))
            return (new LaunchInfo { Type = LaunchType.Aumid, Aumid = w.Aumid }, true);
        if (!string.IsNullOrEmpty(w.ExePath))
            return (new LaunchInfo
            {
                Type = LaunchType.Exe,
                ExePath = w.ExePath,
                WorkingDir = Path.GetDirectoryName(w.ExePath),
            }, true);
        // No AUMID and no exe path: the entry is kept for matching but flagged as not
        // relaunchable.
        return (new LaunchInfo { Type = LaunchType.Exe }, false);
    }

    /// <remarks>Prima il monitor che contiene il centro del rect, altrimenti il più vicino.</remarks>
    private static MonitorInfoModel? FindMonitorForRect(RectModel rect, IReadOnlyList<MonitorInfoModel> monitors)
    {
        if (monitors.Count == 0) return null;
        foreach (var m in monitors)
        {
            var b = m.BoundsVirtual;
            // Half-open test (Right and Bottom excluded), so a center on a shared edge belongs to
            // only one monitor.
            if (rect.CenterX >= b.Left && rect.CenterX < b.Right &&
                rect.CenterY >= b.Top && rect.CenterY < b.Bottom)
                return m;
        }
        // Fallback: distanza centro-centro, così una finestra oltre il bordo
        // virtuale viene comunque catturata.
        MonitorInfoModel? best = monitors[0];
        long bestDist = long.MaxValue;
        foreach (var m in monitors)
        {
            // Distances are in long so the squared sum cannot overflow int, even for large virtual
            // coordinates.
            long dx = m.BoundsVirtual.CenterX - rect.CenterX;
            long dy = m.BoundsVirtual.CenterY - rect.CenterY;
            long d = dx * dx + dy * dy;
            // Strict less-than: on ties the earlier monitor in the list wins.
            if (d < bestDist) { bestDist = d; best = m; }
        }
        return best;
    }
}
