/*
 * How to relaunch a window's app: an exe path with args and working directory, or an AUMID.
 */
namespace Monitile.Core.Models;

public sealed class LaunchInfo
{
    public LaunchType Type { get; set; }
    public string? ExePath { get; set; }
    public string? Args { get; set; }
    public string? Aumid { get; set; }
    public string? WorkingDir { get; set; }
}
