/*
 * Registers the tracker to run at user logon, either as a Task Scheduler task through schtasks.exe
 * or, as a fallback, as a value under the current user's Run key through reg.exe. Each public
 * method builds one command line and passes it to one of two private runners. The runners start
 * the tool hidden, wait for it to exit and treat exit code zero as success. Queries and the
 * Run-key delete pass silentFailure, so an absent task or value, which is an expected outcome, is
 * not logged.
 */
using System;
using System.Diagnostics;
using Monitile.Core.Logging;

namespace Monitile.Core.Services;

/// <summary>
/// Esecuzione all'avvio con autorizzazione dell'utente: task Pianificazione
/// (schtasks.exe, via Process.Start) con fallback
/// HKCU\...\Run. Nessun elevamento, nessun privilegio richiesto.
/// </summary>
public sealed class AutoStartService
{
    /// <summary>
    /// Create, delete and query all address the task by this name, so a task created under a
    /// different name is not found by them.
    /// </summary>
    private const string TaskName = "Monitile Tracker";
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string RunValueName = "Monitile";
    private const string RunKeyFull = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>
    /// The path is wrapped in escaped quotes so that a path with spaces stays one command; /RL
    /// LIMITED runs it without elevation, and /F overwrites a same-named task, so repeated calls do
    /// not fail.
    /// </summary>
    public bool EnableLogonTask(string trackerExePath) =>
        RunSchtasks($"/Create /TN \"{TaskName}\" /TR \"\\\"{trackerExePath}\\\"\" /SC ONLOGON /RL LIMITED /F");

    public bool DisableLogonTask() => RunSchtasks($"/Delete /TN \"{TaskName}\" /F");

    /// <summary>
    /// Exit code zero is read as the task existing; a nonzero code for a missing task is returned
    /// as false without a log entry.
    /// </summary>
    public bool IsLogonTaskEnabled() => RunSchtasks($"/Query /TN \"{TaskName}\"", silentFailure: true);

    private static bool RunSchtasks(string arguments, bool silentFailure = false)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = "schtasks.exe",
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            if (process is null) return false;
            // There is no timeout, so the caller blocks until schtasks exits.
            process.WaitForExit();
            // Standard error is read only when the command fails and failures are not silenced.
            if (process.ExitCode != 0 && !silentFailure)
                Log.Warn($"schtasks {arguments} -> exit {process.ExitCode}: {process.StandardError.ReadToEnd().Trim()}");
            return process.ExitCode == 0;
        }
        catch (Exception ex)
        {
            if (!silentFailure) Log.Error("Esecuzione schtasks fallita", ex);
            return false;
        }
    }

    // ---- Fallback: chiave Run di HKCU tramite reg.exe ----

    public bool EnableRunKey(string trackerExePath) =>
        RunReg($"add \"{RunKeyFull}\" /v {RunValueName} /t REG_SZ /d \"{trackerExePath}\" /f");

    /// <summary>
    /// Silent because deleting a value that is not there fails, and that is expected.
    /// </summary>
    public bool DisableRunKey() =>
        RunReg($"delete \"{RunKeyFull}\" /v {RunValueName} /f", silentFailure: true);

    public bool IsRunKeyEnabled() =>
        RunReg($"query \"{RunKeyFull}\" /v {RunValueName}", silentFailure: true);

    private static bool RunReg(string arguments, bool silentFailure = false)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = "reg.exe",
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            if (process is null) return false;
            process.WaitForExit();
            return process.ExitCode == 0;
        }
        catch (Exception ex)
        {
            // reg.exe's own nonzero exit is never logged here; only a failure to start the process
            // is.
            if (!silentFailure) Log.Error("Esecuzione reg.exe fallita", ex);
            return false;
        }
    }
}
