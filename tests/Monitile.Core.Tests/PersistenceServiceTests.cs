/*
 * Exercises PersistenceService's files under AppPaths.Root. It covers the settings round trip and
 * the fallback to defaults, saving, loading, listing and deleting workspaces, and refusing ids
 * that would point outside the workspace folder or are otherwise invalid. Each test starts with
 * the root removed.
 */
using System.IO;
using System.Linq;
using Monitile.Core.Models;
using Monitile.Core.Services;
using Xunit;

namespace Monitile.Core.Tests;

public class PersistenceServiceTests
{
    private readonly PersistenceService _store = new();

    public PersistenceServiceTests()
    {
        // Root must lie under the test data home before the recursive delete runs; otherwise the
        // assert throws first and nothing is deleted.
        Assert.StartsWith(TestSetup.DataHome, AppPaths.Root);
        if (Directory.Exists(AppPaths.Root)) Directory.Delete(AppPaths.Root, recursive: true);
    }

    [Fact]
    public void SettingsAreSavedAndReadBackAndCorruptFileGivesDefaults()
    {
        _store.SaveSettings(new AppSettings { ExcludedExeNames = { "explorer.exe" } });
        Assert.Equal(new[] { "explorer.exe" }, _store.LoadSettings().ExcludedExeNames);

        File.WriteAllText(AppPaths.SettingsFile, "{ non è json");
        // An unparseable settings file gives a default AppSettings with an empty list.
        Assert.Empty(_store.LoadSettings().ExcludedExeNames);
    }

    [Fact]
    public void WorkspacesAreSavedLoadedListedAndDeleted()
    {
        var ws = new Workspace { Id = "a1", Name = "primo" };
        ws.Windows.Add(new WindowEntry { Title = "finestra", Placement = { NormalRectInMonitor = new RectModel(1, 2, 3, 4) } });
        _store.SaveWorkspace(ws);
        ws.Name = "rinominato";
        _store.SaveWorkspace(ws);   // il secondo salvataggio sostituisce il file esistente
        _store.SaveWorkspace(new Workspace { Id = "b2", Name = "secondo" });
        // Listing must skip this malformed file instead of failing.
        File.WriteAllText(Path.Combine(AppPaths.WorkspacesDir, "rotto.json"), "{");

        var loaded = _store.LoadWorkspace("a1")!;
        Assert.Equal("rinominato", loaded.Name);
        Assert.Equal(4, loaded.Windows.Single().Placement.NormalRectInMonitor.Bottom);
        // Order() sorts the ids, since the listing order itself isn't asserted.
        Assert.Equal(new[] { "a1", "b2" }, _store.LoadAllWorkspaces().Select(w => w.Id).Order());

        _store.DeleteWorkspace("a1");
        Assert.Null(_store.LoadWorkspace("a1"));
        Assert.Equal("b2", _store.LoadAllWorkspaces().Single().Id);
    }

    /// <summary>
    /// The ids cover a parent-folder escape, a dot and an overlong name; every one must be refused.
    /// </summary>
    [Theory]
    [InlineData("../fuori")]
    [InlineData("a.b")]
    [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa")]
    public void UnsafeIdIsRefusedByLoadSaveAndDelete(string id)
    {
        // Un workspace leggibile fuori dalla cartella workspaces, dove porterebbe "../fuori".
        AppPaths.EnsureCreated();
        // Placed in Root, which is where "../fuori" would resolve from the workspaces folder.
        var outside = Path.Combine(AppPaths.Root, "fuori.json");
        File.WriteAllText(outside, "{\"Id\":\"fuori\"}");

        Assert.Null(_store.LoadWorkspace(id));
        _store.DeleteWorkspace(id);
        _store.SaveWorkspace(new Workspace { Id = id });

        // The content is unchanged, so neither the save nor the delete touched the file.
        Assert.Equal("{\"Id\":\"fuori\"}", File.ReadAllText(outside));
        // The *.json* pattern also matches names that continue after .json; the only file allowed
        // anywhere under Root is the one written above.
        Assert.Equal(new[] { outside }, Directory.EnumerateFiles(AppPaths.Root, "*.json*", SearchOption.AllDirectories));
    }
}
