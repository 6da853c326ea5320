/*
 * Reads and writes the settings file and one JSON file per workspace under the app data folder,
 * through AppJsonContext. Loads fall back instead of throwing: settings fall back to defaults, a
 * single workspace to null, and unreadable files in a bulk load are logged and skipped. Every
 * method that takes an id checks IsValidWorkspaceId before building a path. Saves go through
 * WriteAtomic, which writes a sibling .tmp file and then replaces or moves it onto the target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Monitile.Core.Logging;
using Monitile.Core.Models;

namespace Monitile.Core.Services;

/// <summary>Salvataggio/caricamento di settings e workspace (<c>%LocalAppData%\Monitile\*.json</c>), scrittura atomica temp+replace.</summary>
public sealed class PersistenceService
{
    public AppSettings LoadSettings()
    {
        try
        {
            if (File.Exists(AppPaths.SettingsFile))
            {
                var json = File.ReadAllText(AppPaths.SettingsFile);
                // A file containing JSON null deserializes to null, and the defaults are used.
                var s = JsonSerializer.Deserialize(json, AppJsonContext.Default.AppSettings);
                if (s is not null)
                    return s;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Lettura settings fallita, uso i default.", ex);
        }
        return new AppSettings();
    }

    public void SaveSettings(AppSettings settings)
    {
        // Save errors are not caught and reach the caller.
        AppPaths.EnsureCreated();
        var json = JsonSerializer.Serialize(settings, AppJsonContext.Default.AppSettings);
        WriteAtomic(AppPaths.SettingsFile, json);
    }

    public Workspace? LoadWorkspace(string id)
    {
        // Path traversal: l'id può essere input esterno non fidato.
        if (!AppPaths.IsValidWorkspaceId(id))
        {
            Log.Warn($"Id di workspace rifiutato: '{id}'.");
            return null;
        }
        var path = AppPaths.WorkspaceFile(id);
        if (!File.Exists(path)) return null;
        try
        {
            var json = File.ReadAllText(path);
            return JsonSerializer.Deserialize(json, AppJsonContext.Default.Workspace);
        }
        catch (Exception ex)
        {
            Log.Error($"Lettura workspace {id} fallita.", ex);
            return null;
        }
    }

    public IReadOnlyList<Workspace> LoadAllWorkspaces()
    {
        var list = new List<Workspace>();
        if (!Directory.Exists(AppPaths.WorkspacesDir)) return list;
        // Files are returned in file-system order, without sorting, and the file name is not
        // compared with the Id inside.
        foreach (var file in Directory.EnumerateFiles(AppPaths.WorkspacesDir, "*.json"))
        {
            try
            {
                var ws = JsonSerializer.Deserialize(File.ReadAllText(file), AppJsonContext.Default.Workspace);
                if (ws is not null) list.Add(ws);
            }
            catch (Exception ex)
            {
                Log.Error($"Workspace illeggibile: {file}", ex);
            }
        }
        return list;
    }

    public void SaveWorkspace(Workspace workspace)
    {
        // Non scriverà mai fuori da %LocalAppData%\Monitile\workspaces.
        if (!AppPaths.IsValidWorkspaceId(workspace.Id))
        {
            Log.Warn($"Salvataggio rifiutato, id non valido: '{workspace.Id}'.");
            return;
        }
        AppPaths.EnsureCreated();
        // This changes the caller's object before the write, so the new timestamp stays on it even
        // if the write throws.
        workspace.UpdatedUtc = DateTimeOffset.UtcNow;
        var json = JsonSerializer.Serialize(workspace, AppJsonContext.Default.Workspace);
        WriteAtomic(AppPaths.WorkspaceFile(workspace.Id), json);
    }

    public void DeleteWorkspace(string id)
    {
        if (!AppPaths.IsValidWorkspaceId(id))
        {
            Log.Warn($"Cancellazione rifiutata, id non valido: '{id}'.");
            return;
        }
        var path = AppPaths.WorkspaceFile(id);
        // Deleting an id with no file does nothing.
        if (File.Exists(path)) File.Delete(path);
    }

    private static void WriteAtomic(string path, string content)
    {
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, content);
        // File.Replace needs an existing target, so the first save of a path uses Move instead.
        if (File.Exists(path))
            File.Replace(tmp, path, destinationBackupFileName: null);
        else
            File.Move(tmp, path);
    }
}
