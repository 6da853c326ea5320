/*
 * Walks the top-level windows with EnumWindows and keeps each one that is visible, has a title,
 * has a placement that can be read and whose exe is not excluded. For each kept window it collects
 * the title, the process image path and AUMID, the class name and the show state. It then shifts
 * the restore rectangle from work-area coordinates to virtual-screen coordinates, using the
 * monitor nearest the window. Results keep the order in which EnumWindows delivered them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Monitile.Core.Interop;
using Monitile.Core.Models;

namespace Monitile.Core.Services;

/// <summary>Finestre top-level visibili e con titolo, in ordine EnumWindows, risalite al loro exe.</summary>
public sealed class WindowEnumerator
{
    public List<LiveWindow> Enumerate(AppSettings? settings)
    {
        // Null settings means no exclusions. The comparer lets "explorer.exe" also exclude
        // "Explorer.EXE".
        var excluded = new HashSet<string>(settings?.ExcludedExeNames ?? [], StringComparer.OrdinalIgnoreCase);
        var result = new List<LiveWindow>();
        // Every branch returns true, so a rejected window is skipped rather than ending the walk.
        NativeMethods.EnumWindows((hwnd, _) =>
        {
            if (!NativeMethods.IsWindowVisible(hwnd)) return true;
            // GetWindowTextLength leaves out the terminator, so the extra char lets GetWindowText
            // copy the whole title.
            var title = ReadText(hwnd, NativeMethods.GetWindowTextLength(hwnd) + 1, NativeMethods.GetWindowText);
            if (title.Length == 0) return true;

            NativeMethods.GetWindowThreadProcessId(hwnd, out var pid);
            // A process that can't be opened yields an empty path and exe name, which the
            // exclusion set matches only if it holds an empty string.
            var (exePath, aumid) = ReadProcess(pid);
            var exeName = Path.GetFileName(exePath);
            if (excluded.Contains(exeName)) return true;

            var wp = WINDOWPLACEMENT.Create();
            // Create has already set Length. Windows whose placement can't be read are dropped.
            if (!NativeMethods.GetWindowPlacement(hwnd, ref wp)) return true;
            // ShowCmd 2 gives Minimized, 3 gives Maximized, and any other value gives Normal.
            var state = wp.ShowCmd switch
            {
                NativeMethods.SW_SHOWMINIMIZED => WindowStateKind.Minimized,
                NativeMethods.SW_SHOWMAXIMIZED => WindowStateKind.Maximized,
                _ => WindowStateKind.Normal,
            };

            // Class names are read into a fixed 256-char buffer.
            result.Add(new LiveWindow
            {
                Hwnd = hwnd,
                ProcessId = pid,
                ClassName = ReadText(hwnd, 256, NativeMethods.GetClassName),
                Title = title,
                ExePath = exePath,
                ExeName = exeName,
                Aumid = aumid,
                State = state,
                NormalRectVirtual = ToVirtual(hwnd, wp.NormalPosition),
            });
            return true;
        }, IntPtr.Zero);
        return result;
    }

    /// <summary>
    /// Used for both title and class reads: read gets the buffer and its length and returns the
    /// chars copied, and a result of zero or less gives an empty string.
    /// </summary>
    private static string ReadText(nint hwnd, int capacity, Func<nint, char[], int, int> read)
    {
        var buffer = new char[capacity];
        int n = read(hwnd, buffer, buffer.Length);
        return n > 0 ? new string(buffer, 0, n) : string.Empty;
    }

    /// <summary>Path dell'exe (vuoto se il processo non si apre) e AUMID (null se non ne ha).</summary>
    private static (string ExePath, string? Aumid) ReadProcess(uint pid)
    {
        var h = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
        if (h == IntPtr.Zero) return (string.Empty, null);
        try
        {
            // A path longer than this buffer makes the query fail, which leaves the path empty.
            var path = new char[1024];
            uint size = (uint)path.Length;
            var exePath = NativeMethods.QueryFullProcessImageName(h, 0, path, ref size)
                ? new string(path, 0, (int)size)
                : string.Empty;

            // A returned length of 1 would be only the terminator, so it counts as no AUMID.
            var id = new char[NativeMethods.APPLICATION_USER_MODEL_ID_MAX_LENGTH];
            uint length = (uint)id.Length;
            // La lunghezza restituita include il terminatore.
            string? aumid = NativeMethods.GetApplicationUserModelId(h, ref length, id) == 0 && length > 1
                ? new string(id, 0, (int)length - 1)
                : null;
            return (exePath, aumid);
        }
        finally
        {
            // Runs on every path once the open has succeeded, including when a query throws.
            NativeMethods.CloseHandle(h);
        }
    }

    /// <summary>
    /// rcNormalPosition è in coordinate workspace (relative all'area di lavoro): lo spostiamo
    /// dello scarto tra area di lavoro e bounds del monitor della finestra.
    /// </summary>
    private static RectModel ToVirtual(nint hwnd, RECT normal)
    {
        var rect = normal.ToModel();
        var mi = MONITORINFOEX.Create();
        // If the nearest monitor's info can't be read, the rect comes back without any shift.
        if (!NativeMethods.GetMonitorInfo(NativeMethods.MonitorFromWindow(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST), ref mi))
            return rect;
        // Example: a work-area top of -160 and a monitor top of -200 give dy = 40, so a restore
        // top of -100 becomes -60 in virtual coordinates.
        int dx = mi.Work.Left - mi.Monitor.Left;
        int dy = mi.Work.Top - mi.Monitor.Top;
        return new RectModel(rect.Left + dx, rect.Top + dy, rect.Right + dx, rect.Bottom + dy);
    }
}
