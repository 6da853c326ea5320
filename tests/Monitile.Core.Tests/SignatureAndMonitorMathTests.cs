/*
 * Pure checks on WorkspaceSignature and on MonitorService's static helpers. They cover how the
 * workspace signature reacts to field changes, order-independent monitor signatures, conversion
 * between virtual and monitor-relative rectangles, DPI rescaling, monitor choice and visibility.
 * Monitor builds a 1000×1000 monitor at a given origin, with a work area 40 pixels shorter.
 */
using System;
using System.Collections.Generic;
using Monitile.Core.Models;
using Monitile.Core.Services;
using Xunit;

namespace Monitile.Core.Tests;

public class SignatureAndMonitorMathTests
{
    private static MonitorInfoModel Monitor(string id, int left, int top, int dpi = 96) => new()
    {
        StableId = id,
        DeviceName = @"\\.\DISPLAY1",
        BoundsVirtual = new RectModel(left, top, left + 1000, top + 1000),
        WorkAreaVirtual = new RectModel(left, top, left + 1000, top + 960),
        Dpi = dpi,
    };

    private static Workspace Sample()
    {
        var ws = new Workspace { Monitors = { Monitor("M1", 0, 0) } };
        ws.Windows.Add(new WindowEntry
        {
            MatchKey = { ExePath = "C:/a/app.exe", ExeName = "app.exe", WindowClass = "W", Aumid = "x!App" },
            Launch = { Type = LaunchType.Aumid, ExePath = "C:/a/app.exe", Args = "-n", Aumid = "x!App", WorkingDir = "C:/a" },
            Placement = { MonitorStableId = "M1", NormalRectInMonitor = new RectModel(1, 2, 3, 4), DpiAtCapture = 96 },
            Title = "t",
        });
        return ws;
    }

    /// <summary>
    /// Each action changes one field of Sample. Its index goes into the failure message, so a
    /// failing case names its change.
    /// </summary>
    public static IEnumerable<object[]> FieldChanges()
    {
        var changes = new Action<Workspace>[]
        {
            w => w.Monitors[0].StableId = "M2", w => w.Monitors[0].DeviceName = "D2",
            w => w.Monitors[0].BoundsVirtual.Left = 9, w => w.Monitors[0].WorkAreaVirtual.Bottom = 9,
            w => w.Monitors[0].Dpi = 144, w => w.Monitors[0].IsPrimary = true,
            w => w.Windows[0].MatchKey.ExePath = "C:/b/app.exe", w => w.Windows[0].MatchKey.ExeName = "b.exe",
            w => w.Windows[0].MatchKey.WindowClass = "V", w => w.Windows[0].MatchKey.Aumid = null,
            w => w.Windows[0].Launch.Type = LaunchType.Exe, w => w.Windows[0].Launch.ExePath = "C:/b",
            w => w.Windows[0].Launch.Args = "", w => w.Windows[0].Launch.Aumid = "y!App",
            w => w.Windows[0].Launch.WorkingDir = "C:/b", w => w.Windows[0].Placement.MonitorStableId = "M2",
            w => w.Windows[0].Placement.State = WindowStateKind.Maximized,
            w => w.Windows[0].Placement.NormalRectInMonitor.Top = 9, w => w.Windows[0].Placement.DpiAtCapture = 120,
            w => w.Windows[0].InstanceHint = 1, w => w.Windows[0].Title = "u", w => w.Windows[0].Restorable = true,
        };
        for (int i = 0; i < changes.Length; i++) yield return new object[] { i, changes[i] };
    }

    [Theory]
    [MemberData(nameof(FieldChanges))]
    public void AnyFieldChangeChangesTheWorkspaceSignature(int index, Action<Workspace> change)
    {
        // Compared against a fresh Sample, so each change is judged on its own.
        var ws = Sample();
        change(ws);
        Assert.True(WorkspaceSignature.Compute(Sample()) != WorkspaceSignature.Compute(ws), $"change {index}");
    }

    [Fact]
    public void MonitorSignatureIgnoresOrderAndDpi()
    {
        var a = Monitor("A", 0, 0);
        var b = Monitor("b", 1000, 0);
        // Swapping the order and giving b DPI 144 keeps the signature the same; changing a stable
        // id does not.
        Assert.Equal(MonitorService.Signature(new[] { a, b }), MonitorService.Signature(new[] { Monitor("b", 1000, 0, 144), a }));
        Assert.NotEqual(MonitorService.Signature(new[] { a, b }), MonitorService.Signature(new[] { a, Monitor("c", 1000, 0) }));
    }

    [Fact]
    public void RelativeCoordinatesRoundTrip()
    {
        var monitor = Monitor("M", -1280, -200);
        // -1200 - (-1280) = 80 and -100 - (-200) = 100. FromMonitorRelative then adds the bounds
        // origin back.
        var rel = MonitorService.ToMonitorRelative(new RectModel(-1200, -100, -800, 200), monitor);
        Assert.Equal((80, 100, 480, 400), (rel.Left, rel.Top, rel.Right, rel.Bottom));
        var back = MonitorService.FromMonitorRelative(rel, monitor.BoundsVirtual);
        Assert.Equal((-1200, -100, -800, 200), (back.Left, back.Top, back.Right, back.Bottom));
    }

    [Fact]
    public void RescaleForDpiScalesOriginAndSizeApartAndCopiesOnUnknownDpi()
    {
        // Going from 96 to 144 is ×1.5. Left 101 gives 151.5 and is expected as 152; width 201
        // gives 301.5 and is expected as 302. Scaling Right instead (302 → 453) would yield width
        // 301, so the origin and the size are scaled separately.
        var r = MonitorService.RescaleForDpi(new RectModel(101, 0, 302, 100), 96, 144);
        Assert.Equal((152, 302, 150), (r.Left, r.Width, r.Height));

        var source = new RectModel(1, 2, 3, 4);
        // A DPI of 0 returns a new object with the same edges.
        var copy = MonitorService.RescaleForDpi(source, 0, 144);
        Assert.NotSame(source, copy);
        Assert.Equal((1, 2, 3, 4), (copy.Left, copy.Top, copy.Right, copy.Bottom));
    }

    [Fact]
    public void FindBestMonitorPrefersStableIdThenNearest()
    {
        var far = Monitor("SAVED", 5000, 0);
        var near = Monitor("OTHER", 0, 0);
        var saved = Monitor("saved", 100, 0);
        // Stable id "saved" matches "SAVED" regardless of case, and that match wins even though
        // the other monitor is nearer to x = 100.
        Assert.Same(far, MonitorService.FindBestMonitor(saved, new[] { near, far }));
        saved.StableId = "gone";
        // Without an id match the nearest monitor is chosen, whatever the list order; an empty
        // list gives null.
        Assert.Same(near, MonitorService.FindBestMonitor(saved, new[] { far, near }));
        Assert.Null(MonitorService.FindBestMonitor(saved, Array.Empty<MonitorInfoModel>()));
    }

    [Fact]
    public void RectIsVisibleFromOneFifthOfItsArea()
    {
        var monitors = new[] { Monitor("M", 0, 0) };
        // 1000×500: 200 colonne sul monitor = 100.000 px = 0,2 esatto.
        Assert.True(MonitorService.IsRectVisibleOnAny(new RectModel(800, 0, 1800, 500), monitors));
        // Shifted by one pixel: 199 columns × 500 = 99,500 px, which is under 0.2 of 500,000.
        Assert.False(MonitorService.IsRectVisibleOnAny(new RectModel(801, 0, 1801, 500), monitors));
    }
}
