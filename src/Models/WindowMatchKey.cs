/*
 * The captured fields used to recognise a live window again: exe path and name, class, and an
 * optional AUMID.
 */
namespace Monitile.Core.Models;

public sealed class WindowMatchKey
{
    public string ExePath { get; set; } = string.Empty;
    public string ExeName { get; set; } = string.Empty;
    public string WindowClass { get; set; } = string.Empty;
    public string? Aumid { get; set; }
}
