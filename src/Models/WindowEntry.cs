using System;

namespace Monitile.Core.Models;

/// <summary>Una finestra del workspace: come riconoscerla, come rilanciarla, dove metterla.</summary>
public sealed class WindowEntry
{
    public WindowMatchKey MatchKey { get; set; } = new();
    public LaunchInfo Launch { get; set; } = new();
    public PlacementInfo Placement { get; set; } = new();

    /// <summary>Quante finestre dello stesso exe la precedono nella cattura (0 = la prima).</summary>
    public int InstanceHint { get; set; }

    public string Title { get; set; } = string.Empty;
    public DateTimeOffset LastSeenUtc { get; set; }

    /// <summary>False quando non c'è né AUMID né exe da rilanciare.</summary>
    public bool Restorable { get; set; }
}
