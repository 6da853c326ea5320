/*
 * Declares the user32, kernel32 and shcore imports and constants that the window and monitor
 * readers call. Any structure passed by ref must have its size field set first, which the structs'
 * Create methods do. Both enumeration calls are driven by the delegates declared here. Each
 * callback runs synchronously for every item and keeps the walk going only while it returns true.
 * Text is read into caller-supplied char arrays whose length is passed along, and each read
 * returns the count of chars copied.
 */
using System.Runtime.InteropServices;

namespace Monitile.Core.Interop;

/// <summary>
/// Import Win32. Ogni funzione con stringhe è importata col suo nome W esplicito (EntryPoint):
/// fuori da Windows .NET non aggiunge il suffisso da solo.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// Bit in MONITORINFOEX.Flags that marks the primary monitor.
    /// </summary>
    public const uint MONITORINFOF_PRIMARY = 0x1;
    /// <summary>
    /// EnumDisplayDevices flag that makes DeviceID hold the device interface name.
    /// </summary>
    public const uint EDD_GET_DEVICE_INTERFACE_NAME = 0x1;
    /// <summary>
    /// Makes MonitorFromWindow return the closest monitor when the window lies on none.
    /// </summary>
    public const uint MONITOR_DEFAULTTONEAREST = 0x2;
    /// <summary>
    /// The only access requested before the image name and AUMID are queried.
    /// </summary>
    public const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
    /// <summary>
    /// Compared with WINDOWPLACEMENT.ShowCmd; 2 and 3 are the only values mapped away from Normal.
    /// </summary>
    public const uint SW_SHOWMINIMIZED = 2;
    public const uint SW_SHOWMAXIMIZED = 3;

    /// <summary>Max lunghezza di un AUMID, terminatore incluso.</summary>
    public const int APPLICATION_USER_MODEL_ID_MAX_LENGTH = 130;

    /// <summary>
    /// Called once per monitor; return true to keep enumerating.
    /// </summary>
    public delegate bool MonitorEnumProc(nint hMonitor, nint hdc, ref RECT lprcMonitor, nint dwData);

    /// <summary>
    /// Called once per top-level window; returning false would end EnumWindows early.
    /// </summary>
    public delegate bool EnumWindowsProc(nint hWnd, nint lParam);

    // ---- Monitor ----

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool EnumDisplayMonitors(nint hdc, nint lprcClip, MonitorEnumProc lpfnEnum, nint dwData);

    /// <summary>
    /// lpmi.Size must already be set, so pass MONITORINFOEX.Create().
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetMonitorInfoW", CharSet = CharSet.Unicode)]
    public static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFOEX lpmi);

    /// <summary>
    /// lpDevice null lists adapters; an adapter's name lists its monitors.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "EnumDisplayDevicesW", CharSet = CharSet.Unicode)]
    public static extern bool EnumDisplayDevices(string? lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

    /// <summary>
    /// Returns an HRESULT, where 0 means success.
    /// </summary>
    [DllImport("shcore.dll", CharSet = CharSet.Unicode)]
    public static extern int GetDpiForMonitor(nint hmonitor, MonitorDpiType dpiType, out uint dpiX, out uint dpiY);

    /// <summary>
    /// Takes one of the MONITOR_DEFAULTTO flags and returns a monitor handle.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern nint MonitorFromWindow(nint hwnd, uint dwFlags);

    // ---- Finestre ----

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);

    /// <summary>
    /// Skips hidden top-level windows.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool IsWindowVisible(nint hWnd);

    /// <summary>
    /// The length excludes the terminator, so callers allocate one extra char.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowTextLengthW", CharSet = CharSet.Unicode)]
    public static extern int GetWindowTextLength(nint hWnd);

    /// <summary>
    /// Returns the number of chars copied, without the terminator, and 0 when there is no title.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
    public static extern int GetWindowText(nint hWnd, char[] lpString, int nMaxCount);

    /// <summary>
    /// Fills the class name and returns its length.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode)]
    public static extern int GetClassName(nint hWnd, char[] lpClassName, int nMaxCount);

    /// <summary>
    /// The return value is the thread id; the process id comes back through the out parameter.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    /// <summary>
    /// lpwndpl.Length must be set first, as WINDOWPLACEMENT.Create does.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool GetWindowPlacement(nint hWnd, ref WINDOWPLACEMENT lpwndpl);

    // ---- Processi ----

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern nint OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

    /// <summary>
    /// lpdwSize goes in as the buffer length and comes back as the number of chars written.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "QueryFullProcessImageNameW", CharSet = CharSet.Unicode)]
    public static extern bool QueryFullProcessImageName(nint hProcess, uint dwFlags, char[] lpExeName, ref uint lpdwSize);

    /// <summary>0 (ERROR_SUCCESS) se il processo ha un AUMID.</summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern int GetApplicationUserModelId(nint hProcess, ref uint applicationUserModelIdLength, char[] applicationUserModelId);

    /// <summary>
    /// Releases the handle that OpenProcess returned.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern bool CloseHandle(nint hObject);
}
