/*
 * Checks that AutoStartService can enable, detect and disable both a logon task and a Run registry
 * value, using an exe path that contains a space. After each enable, the state file written under
 * TestSetup.DataHome must hold the full path. After a disable, the check reports false and a
 * second disable returns false.
 */
using System.IO;
using Monitile.Core.Services;
using Xunit;

namespace Monitile.Core.Tests;

/// <summary>Attraverso gli stand-in schtasks.exe e reg.exe, che tengono lo stato sotto XDG_DATA_HOME.</summary>
public class AutoStartServiceTests
{
    private const string TrackerExe = "/opt/Monitile Tracker/Monitile.Tracker";
    private static readonly string StandinState = Path.Combine(TestSetup.DataHome, "windows-standin");
    private readonly AutoStartService _autoStart = new();

    [Fact]
    public void LogonTaskIsCreatedWithTheWholePathQueriedAndDeleted()
    {
        Assert.True(_autoStart.EnableLogonTask(TrackerExe));
        Assert.True(_autoStart.IsLogonTaskEnabled());
        // The task command must be the path wrapped in quotes, so the space doesn't split it.
        Assert.Equal($"\"{TrackerExe}\"", File.ReadAllText(Path.Combine(StandinState, "tasks", "Monitile Tracker")));

        Assert.True(_autoStart.DisableLogonTask());
        Assert.False(_autoStart.IsLogonTaskEnabled());
        // Disabling something that is already gone reports false rather than succeeding.
        Assert.False(_autoStart.DisableLogonTask());
    }

    [Fact]
    public void RunKeyIsAddedWithTheWholePathQueriedAndDeleted()
    {
        Assert.True(_autoStart.EnableRunKey(TrackerExe));
        Assert.True(_autoStart.IsRunKeyEnabled());
        // The Run value stores the path without quotes.
        Assert.Equal(TrackerExe, File.ReadAllText(Path.Combine(StandinState, "registry",
            "HKCU/Software/Microsoft/Windows/CurrentVersion/Run/Monitile")));

        Assert.True(_autoStart.DisableRunKey());
        Assert.False(_autoStart.IsRunKeyEnabled());
        Assert.False(_autoStart.DisableRunKey());
    }
}
