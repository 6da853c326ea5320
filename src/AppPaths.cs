using System;
using System.IO;

namespace Monitile.Core.Services;

/// <summary>Percorsi dei dati locali: %LocalAppData%\Monitile\.</summary>
public static class AppPaths
{
    /// <summary>
    /// Root is resolved once per process; every other path derives from it, so a redirected
    /// LocalAppData after startup is not picked up.
    /// </summary>
    public static string Root { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Monitile");

    public static string WorkspacesDir => Path.Combine(Root, "workspaces");
    public static string LogsDir => Path.Combine(Root, "logs");
    public static string SettingsFile => Path.Combine(Root, "settings.json");
    public static string AutoSessionFile => Path.Combine(Root, "autosession.json");
    public static string LicenseFile => Path.Combine(Root, "license.key");
    public static string TrialFile => Path.Combine(Root, "trial.json");

    public static string TrackerLog => Path.Combine(LogsDir, "tracker.log");
    public static string EditorLog => Path.Combine(LogsDir, "editor.log");

    // L'id di un workspace finisce nel nome del file: ammettiamo SOLO lettere e cifre
    // ASCII, trattino e underscore. Niente punti, separatori o caratteri di path:
    // l'id va trattato come input non fidato.
    public static bool IsValidWorkspaceId(string? id)
    {
        // Null, empty and anything over 64 chars are rejected before the character scan, which
        // keeps generated file names bounded.
        if (string.IsNullOrEmpty(id) || id.Length > 64)
            return false;
        foreach (var c in id)
            if (!char.IsAsciiLetterOrDigit(c) && c != '-' && c != '_')
                return false;
        return true;
    }

    /// <summary>
    /// Assumes an id already accepted by IsValidWorkspaceId; Path.Combine with a rooted or dotted
    /// id would leave WorkspacesDir.
    /// </summary>
    public static string WorkspaceFile(string id) => Path.Combine(WorkspacesDir, id + ".json");

    /// <summary>
    /// CreateDirectory is a no-op on existing folders, so this may be called before every write.
    /// </summary>
    public static void EnsureCreated()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(WorkspacesDir);
        Directory.CreateDirectory(LogsDir);
    }
}
