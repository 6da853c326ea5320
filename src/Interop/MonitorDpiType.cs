/*
 * DPI kinds that GetDpiForMonitor accepts, numbered as Win32 expects.
 */
namespace Monitile.Core.Interop;

internal enum MonitorDpiType
{
    Effective = 0,
    Angular = 1,
    Raw = 2,
}
