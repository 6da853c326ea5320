using System.Collections.Generic;

namespace Monitile.Core.Models;

/// <summary>Impostazioni utente (settings.json).</summary>
public sealed class AppSettings
{
    /// <summary>Nomi di exe (es. "explorer.exe") esclusi dalla cattura, senza distinzione di maiuscole.</summary>
    public List<string> ExcludedExeNames { get; set; } = new();
}
