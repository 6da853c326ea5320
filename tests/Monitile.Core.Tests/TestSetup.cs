using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// I test condividono AppPaths.Root e il desktop dello stand-in Win32: niente parallelismo.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Monitile.Core.Tests;

internal static class TestSetup
{
    /// <summary>XDG_DATA_HOME dei test: AppPaths.Root (letto una volta per processo) e gli stand-in finiscono qui.</summary>
    public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "monitile-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>La cartella deve esistere: altrimenti GetFolderPath restituisce "" e Root diventa relativo.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(DataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
    }
}
