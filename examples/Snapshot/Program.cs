using System;
using System.Linq;
using Monitile.Core.Services;

namespace Monitile.Snapshot;

/// <summary>
/// Esempio d'uso della libreria: stato della licenza; con un nome come argomento cattura il
/// desktop corrente in un nuovo workspace e lo salva; poi elenca i workspace salvati.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        LicenseService.EnsureTrialStarted();
        var license = new LicenseService().Current;
        Console.WriteLine($"Licenza: {license.Tier}, prova: {(license.IsTrial ? "sì" : "no")}, fine: {license.ExpiresUtc?.ToString("u") ?? "-"}");

        var store = new PersistenceService();
        if (args.Length > 0)
        {
            var capture = new CaptureService(new WindowEnumerator(), new MonitorService());
            var created = capture.CaptureNew(args[0], store.LoadSettings());
            store.SaveWorkspace(created);
            Console.WriteLine($"Workspace salvato: {created.Id}");
        }

        foreach (var ws in store.LoadAllWorkspaces().OrderBy(w => w.CreatedUtc))
        {
            Console.WriteLine($"{ws.Name} ({ws.Id}): {ws.Monitors.Count} monitor, {ws.Windows.Count} finestre");
            foreach (var w in ws.Windows)
            {
                var r = w.Placement.NormalRectInMonitor;
                Console.WriteLine($"  {w.MatchKey.ExeName} su {w.Placement.MonitorStableId}, {w.Placement.State}, {r.Left},{r.Top},{r.Right},{r.Bottom}");
            }
        }
    }
}
