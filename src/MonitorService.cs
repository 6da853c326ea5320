/*
 * Lists the attached monitors through Win32 and gives each one a StableId: the device interface
 * name if one is available, otherwise a device-name-and-size string. Signature joins the sorted
 * IDs into one key for a monitor setup. The static methods convert rectangles between
 * virtual-desktop and monitor-relative coordinates, rescale them for DPI, choose the current
 * monitor that best stands in for a saved one, and test whether a rectangle shows enough on
 * screen. They are pure computations that read no system state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monitile.Core.Interop;
using Monitile.Core.Models;

namespace Monitile.Core.Services;

/// <summary>Enumerazione monitor e matematica delle coordinate (virtual ↔ relative ↔ rescaled).</summary>
public sealed class MonitorService
{
    public List<MonitorInfoModel> GetMonitors()
    {
        var result = new List<MonitorInfoModel>();
        // Returning true keeps the enumeration going; a monitor whose info cannot be read is
        // skipped instead of stopping the loop.
        NativeMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (nint hMon, nint hdc, ref RECT rc, nint data) =>
        {
            var mi = MONITORINFOEX.Create();
            if (!NativeMethods.GetMonitorInfo(hMon, ref mi))
                return true;
            // 96 is used when the DPI query fails or reports zero.
            int dpi = 96;
            if (NativeMethods.GetDpiForMonitor(hMon, MonitorDpiType.Effective, out var dpiX, out _) == 0 && dpiX > 0)
                dpi = (int)dpiX;
            result.Add(new MonitorInfoModel
            {
                DeviceName = mi.Device,
                StableId = BuildStableId(mi.Device, mi.Monitor),
                BoundsVirtual = mi.Monitor.ToModel(),
                WorkAreaVirtual = mi.Work.ToModel(),
                Dpi = dpi,
                IsPrimary = (mi.Flags & NativeMethods.MONITORINFOF_PRIMARY) != 0,
            });
            return true;
        }, IntPtr.Zero);
        return result;
    }

    private static string BuildStableId(string deviceName, RECT bounds)
    {
        try
        {
            var dd = DISPLAY_DEVICE.Create();
            if (NativeMethods.EnumDisplayDevices(deviceName, 0, ref dd, NativeMethods.EDD_GET_DEVICE_INTERFACE_NAME) &&
                !string.IsNullOrWhiteSpace(dd.DeviceID))
                return dd.DeviceID;
        }
        catch { /* fallback robusto sotto */ }
        // A 1920×1080 display gives its device name followed by "|1920x1080", so the ID changes if
        // the resolution changes.
        return $"{deviceName}|{bounds.Width}x{bounds.Height}";
    }

    /// <summary>Firma di configurazione: SOLO gli stable monitor-ID, ordinati. DPI/bounds/workarea/primary escluse (live, riscalabili).</summary>
    public static string Signature(IEnumerable<MonitorInfoModel> monitors) =>
        string.Join("|", monitors.Select(m => m.StableId).OrderBy(s => s, StringComparer.OrdinalIgnoreCase));

    /// <summary>Coordinate virtuali → relative all'angolo in alto a sinistra del monitor.</summary>
    public static RectModel ToMonitorRelative(RectModel virtualRect, MonitorInfoModel monitor)
    {
        // The monitor's origin is subtracted; for a monitor at Left -1920, a window at Left -1800
        // becomes Left 120.
        int ox = monitor.BoundsVirtual.Left;
        int oy = monitor.BoundsVirtual.Top;
        return new RectModel(
            virtualRect.Left - ox,
            virtualRect.Top - oy,
            virtualRect.Right - ox,
            virtualRect.Bottom - oy);
    }

    public static RectModel FromMonitorRelative(RectModel relRect, RectModel targetBoundsVirtual)
    {
        int ox = targetBoundsVirtual.Left;
        int oy = targetBoundsVirtual.Top;
        return new RectModel(
            relRect.Left + ox,
            relRect.Top + oy,
            relRect.Right + ox,
            relRect.Bottom + oy);
    }

    /// <summary>Riscala coordinate relative da fromDpi a toDpi (arrotondate con Math.Round).</summary>
    public static RectModel RescaleForDpi(RectModel relRect, int fromDpi, int toDpi)
    {
        // Invalid or equal DPIs return a copy, so the caller may change the result without
        // affecting the input.
        if (fromDpi <= 0 || toDpi <= 0 || fromDpi == toDpi)
            return relRect.Clone();
        // From 96 to 144 DPI, s is 1.5: (100,50)-(900,650), sized 800×600, becomes
        // (150,75)-(1350,975). Width and height are scaled separately so that rounding the size
        // does not depend on the origin.
        double s = (double)toDpi / fromDpi;
        int l = (int)Math.Round(relRect.Left * s);
        int t = (int)Math.Round(relRect.Top * s);
        int w = (int)Math.Round(relRect.Width * s);
        int h = (int)Math.Round(relRect.Height * s);
        return new RectModel(l, t, l + w, t + h);
    }

    /// <summary>Stesso stable id → stesso monitor; altrimenti il più vicino.</summary>
    public static MonitorInfoModel? FindBestMonitor(MonitorInfoModel saved, IReadOnlyList<MonitorInfoModel> current)
    {
        if (current.Count == 0) return null;
        // The ID match ignores case, the same comparison Signature uses for sorting.
        var same = current.FirstOrDefault(m =>
            string.Equals(m.StableId, saved.StableId, StringComparison.OrdinalIgnoreCase));
        if (same is not null) return same;
        // Nessuno corrisponde: monitor attaccato più vicino (centro a centro).
        var best = current[0];
        long bestDist = long.MaxValue;
        foreach (var m in current)
        {
            long dx = m.BoundsVirtual.CenterX - saved.BoundsVirtual.CenterX;
            long dy = m.BoundsVirtual.CenterY - saved.BoundsVirtual.CenterY;
            long d = dx * dx + dy * dy;
            if (d < bestDist)
            {
                bestDist = d;
                best = m;
            }
        }
        return best;
    }

    /// <summary>True se almeno una frazione (≥ soglia) del rect cade su un monitor.</summary>
    public static bool IsRectVisibleOnAny(RectModel rect, IReadOnlyList<MonitorInfoModel> monitors, double minVisibleFraction = 0.2)
    {
        // Width and height are floored at 1, so a degenerate rectangle cannot divide by zero.
        long area = (long)Math.Max(1, rect.Width) * Math.Max(1, rect.Height);
        foreach (var m in monitors)
        {
            long ix = Math.Max(0, Math.Min(rect.Right, m.BoundsVirtual.Right) - Math.Max(rect.Left, m.BoundsVirtual.Left));
            long iy = Math.Max(0, Math.Min(rect.Bottom, m.BoundsVirtual.Bottom) - Math.Max(rect.Top, m.BoundsVirtual.Top));
            long inter = ix * iy;
            // The fraction is checked per monitor, not summed across monitors. A 1000×500 window
            // with 200×500 on one monitor gives exactly 0.2 and passes, while 15% on each of two
            // monitors fails.
            if (inter > 0 && (double)inter / area >= minVisibleFraction)
                return true;
        }
        return false;
    }
}
