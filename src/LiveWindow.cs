using Monitile.Core.Models;

namespace Monitile.Core.Services;

/// <summary>Finestra reale sul desktop, già risalita all'exe. Lavoro intermedio della cattura.</summary>
public sealed class LiveWindow
{
    public nint Hwnd { get; init; }
    public uint ProcessId { get; init; }
    public string ClassName { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string ExePath { get; init; } = string.Empty;
    public string ExeName { get; init; } = string.Empty;

    /// <summary>AUMID dell'app, se la finestra è di un'app UWP/Store (priorità sull'exe).</summary>
    public string? Aumid { get; init; }

    /// <summary>Stato della finestra (normale, minimizzata, massimizzata).</summary>
    public WindowStateKind State { get; init; }

    /// <summary>Rect del restore placement, COORDINATE VIRTUAL.</summary>
    public RectModel NormalRectVirtual { get; init; } = new();
}
