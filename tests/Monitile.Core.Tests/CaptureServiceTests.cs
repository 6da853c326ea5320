/*
 * Captures monitors and windows from a desktop description that each test writes to a text file in
 * the current directory, so the results depend only on that text. The tests cover monitor reading,
 * which windows CaptureNew keeps, their launch data and monitor-relative placement, and how
 * Recapture replaces a workspace's content while keeping its identity.
 */
using System;
using System.IO;
using System.Linq;
using Monitile.Core.Models;
using Monitile.Core.Services;
using Xunit;

namespace Monitile.Core.Tests;

/// <summary>Cattura sul desktop dello stand-in Win32, che legge win32-standin.txt nella cartella corrente.</summary>
public class CaptureServiceTests
{
    /// <summary>
    /// Tab-separated rows. A monitor row gives device, bounds, work area, DPI, primary flag and
    /// stable id. A window row gives an id, exe path, AUMID, class, title, visible flag, show
    /// command and restore rect. The rows for the hidden window, the untitled window and the
    /// explorer window must be filtered out, leaving four.
    /// </summary>
    private const string Desktop =
        "monitor\t\\\\.\\DISPLAY1\t0,0,1920,1080\t0,0,1920,1040\t96\t1\tMON-A\n" +
        "monitor\t\\\\.\\DISPLAY2\t-1280,-200,0,824\t-1280,-160,0,824\t120\t0\t\n" +
        "window\t10\tC:/Apps/App.exe\t\tAppWnd\tuno perché\t1\t1\t100,100,500,400\n" +
        "window\t11\tC:/apps/APP.EXE\t\tAppWnd\tdue\t1\t2\t-1200,-100,-800,200\n" +
        "window\t12\tC:/Store/Calc.exe\tCalc!App\tFrame\tcalc\t1\t3\t5000,100,5400,400\n" +
        "window\t13\t\t\tOrphan\tsenza exe\t1\t1\t10,10,20,20\n" +
        "window\t14\tC:/Apps/hidden.exe\t\tW\tnascosta\t0\t1\t0,0,10,10\n" +
        "window\t15\tC:/Apps/notitle.exe\t\tW\t\t1\t1\t0,0,10,10\n" +
        "window\t16\tC:/Windows/Explorer.EXE\t\tW\tesplora\t1\t1\t0,0,10,10\n";

    private readonly CaptureService _capture = new(new WindowEnumerator(), new MonitorService());
    /// <summary>
    /// The exclusion is lower case while the desktop lists Explorer.EXE, so this also checks
    /// case-insensitive matching.
    /// </summary>
    private readonly AppSettings _settings = new() { ExcludedExeNames = { "explorer.exe" } };

    private static void ShowDesktop(string text) =>
        File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "win32-standin.txt"), text);

    [Fact]
    public void GetMonitorsReadsBoundsDpiPrimaryAndStableId()
    {
        ShowDesktop(Desktop);
        var m = new MonitorService().GetMonitors();
        // DISPLAY2 has no stable id, so the expected fallback is the device name plus the bounds
        // size: 0 - (-1280) = 1280 by 824 - (-200) = 1024.
        Assert.Equal(new[] { "MON-A", @"\\.\DISPLAY2|1280x1024" }, m.Select(x => x.StableId));
        Assert.Equal(@"\\.\DISPLAY2", m[1].DeviceName);
        Assert.Equal((-1280, -200, 0, 824), (m[1].BoundsVirtual.Left, m[1].BoundsVirtual.Top, m[1].BoundsVirtual.Right, m[1].BoundsVirtual.Bottom));
        // The work-area top of -160 differs from the bounds top of -200; this 40-pixel offset is
        // what the capture test relies on.
        Assert.Equal(-160, m[1].WorkAreaVirtual.Top);
        Assert.Equal((96, 120), (m[0].Dpi, m[1].Dpi));
        Assert.Equal((true, false), (m[0].IsPrimary, m[1].IsPrimary));
    }

    [Fact]
    public void CaptureNewPlacesEachWindowOnItsMonitor()
    {
        ShowDesktop(Desktop);
        var ws = _capture.CaptureNew("prova", _settings);

        Assert.Equal("prova", ws.Name);
        Assert.Equal(2, ws.Monitors.Count);
        // Windows keep enumeration order, and the hidden, untitled and excluded ones are absent.
        Assert.Equal(new[] { "uno perché", "due", "calc", "senza exe" }, ws.Windows.Select(w => w.Title));
        var (uno, due, calc, orphan) = (ws.Windows[0], ws.Windows[1], ws.Windows[2], ws.Windows[3]);

        Assert.Equal(("App.exe", "AppWnd", null), (uno.MatchKey.ExeName, uno.MatchKey.WindowClass, uno.MatchKey.Aumid));
        Assert.Equal((LaunchType.Exe, "C:/Apps/App.exe", "C:/Apps", true), (uno.Launch.Type, uno.Launch.ExePath, uno.Launch.WorkingDir, uno.Restorable));
        // The first App.exe window gets InstanceHint 0. The next one gets 1 even though its path
        // differs only in letter case.
        Assert.Equal(("MON-A", 96, 0), (uno.Placement.MonitorStableId, uno.Placement.DpiAtCapture, uno.InstanceHint));

        // Minimizzata, sul secondo monitor: restore rect spostato dell'area di lavoro (+40) e reso relativo.
        var rel = due.Placement.NormalRectInMonitor;
        // Traced: -100 + 40 = -60, and -60 - (-200) = 140; -1200 - (-1280) = 80.
        Assert.Equal((80, 140, 480, 440), (rel.Left, rel.Top, rel.Right, rel.Bottom));
        Assert.Equal((WindowStateKind.Minimized, @"\\.\DISPLAY2|1280x1024", 120, 1),
            (due.Placement.State, due.Placement.MonitorStableId, due.Placement.DpiAtCapture, due.InstanceHint));

        // Fuori da ogni monitor: il più vicino; l'AUMID vince sull'exe.
        Assert.Equal(("MON-A", 5000, WindowStateKind.Maximized), (calc.Placement.MonitorStableId, calc.Placement.NormalRectInMonitor.Left, calc.Placement.State));
        // Calc has both an AUMID and an exe path. When it is launched by AUMID, Launch.ExePath
        // stays null.
        Assert.Equal((LaunchType.Aumid, "Calc!App", null, true), (calc.Launch.Type, calc.Launch.Aumid, calc.Launch.ExePath, calc.Restorable));

        // With neither an exe nor an AUMID, MatchKey keeps the empty path, Launch.ExePath is null
        // and the entry can't be restored.
        Assert.Equal(("", LaunchType.Exe, null, false), (orphan.MatchKey.ExePath, orphan.Launch.Type, orphan.Launch.ExePath, orphan.Restorable));
    }

    [Fact]
    public void RecaptureKeepsIdentityAndReplacesContent()
    {
        ShowDesktop(Desktop);
        var ws = _capture.CaptureNew("prova", _settings);
        // The tuple also moves UpdatedUtc back by an hour, so the later check proves that
        // Recapture stamped a newer time.
        var (id, created, updated) = (ws.Id, ws.CreatedUtc, ws.UpdatedUtc = DateTimeOffset.UtcNow.AddHours(-1));

        // A different single-monitor desktop, so Recapture must replace monitors and windows
        // rather than merge them.
        ShowDesktop("monitor\tD9\t0,0,800,600\t0,0,800,600\t96\t1\tMON-Z\n" +
                    "window\t20\tC:/Apps/new.exe\t\tW\tnuova\t1\t1\t10,10,200,200\n");
        _capture.Recapture(ws, _settings);

        // Id, Name and CreatedUtc survive the recapture.
        Assert.Equal((id, "prova", created), (ws.Id, ws.Name, ws.CreatedUtc));
        Assert.Equal("MON-Z", ws.Monitors.Single().StableId);
        Assert.Equal("nuova", ws.Windows.Single().Title);
        Assert.True(ws.UpdatedUtc > updated);
    }
}
