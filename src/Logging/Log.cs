using System;
using System.IO;
using Monitile.Core.Services;

namespace Monitile.Core.Logging;

/// <summary>Log su file (AppPaths.TrackerLog): una riga per evento. Non lancia mai eccezioni al chiamante.</summary>
public static class Log
{
    private static readonly object Gate = new();

    public static void Info(string message) => Write("INFO", message);

    public static void Warn(string message) => Write("WARN", message);

    public static void Error(string message, Exception ex) =>
        Write("ERROR", $"{message} | {ex.GetType().Name}: {ex.Message}");

    private static void Write(string level, string message)
    {
        try
        {
            var line = $"{DateTimeOffset.UtcNow:O} [{level}] {message}{Environment.NewLine}";
            lock (Gate)
            {
                Directory.CreateDirectory(AppPaths.LogsDir);
                File.AppendAllText(AppPaths.TrackerLog, line);
            }
        }
        catch
        {
            // Il log non deve mai far fallire chi scrive.
        }
    }
}
