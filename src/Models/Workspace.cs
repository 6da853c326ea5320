using System;
using System.Collections.Generic;

namespace Monitile.Core.Models;

/// <summary>Layout salvato: i monitor della cattura e le finestre con la loro posizione.</summary>
public sealed class Workspace
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTimeOffset CreatedUtc { get; set; }
    public DateTimeOffset UpdatedUtc { get; set; }
    public List<MonitorInfoModel> Monitors { get; set; } = new();
    public List<WindowEntry> Windows { get; set; } = new();
}
