/*
 * Tests LicenseService's trial and licence handling against the files in AppPaths. Each test
 * begins with neither a trial file nor a licence file. Results therefore depend only on what the
 * test writes itself or on what EnsureTrialStarted creates.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using Monitile.Core.Models;
using Monitile.Core.Services;
using Xunit;

namespace Monitile.Core.Tests;

public class LicenseServiceTests
{
    private readonly LicenseService _license = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so this cleanup runs before every test.
    /// </summary>
    public LicenseServiceTests()
    {
        AppPaths.EnsureCreated();
        File.Delete(AppPaths.TrialFile);
        File.Delete(AppPaths.LicenseFile);
    }

    private static void WriteTrialStart(DateTimeOffset start) =>
        File.WriteAllText(AppPaths.TrialFile, JsonSerializer.Serialize(new TrialState { StartedUtc = start }, AppJsonContext.Default.TrialState));

    [Fact]
    public void WithoutTrialFileTheLicenceIsFree()
    {
        // Free must be the shared instance itself, not an equal copy.
        Assert.Same(LicenseInfo.Free, _license.Current);
        Assert.False(_license.IsPro);
        Assert.Null(_license.TrialEndsUtc);
    }

    [Fact]
    public void TrialGivesProForFourteenDaysFromTheStoredStart()
    {
        LicenseService.EnsureTrialStarted();
        var current = _license.Current;
        Assert.True(current.IsPro && current.IsTrial);
        Assert.Equal(_license.TrialEndsUtc, current.ExpiresUtc);
        // The expiry must fall within the last minute before fourteen days from now, which allows
        // for the time the test takes.
        Assert.InRange(current.ExpiresUtc!.Value - DateTimeOffset.UtcNow, TimeSpan.FromDays(14) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(14));

        var start = DateTimeOffset.UtcNow.AddDays(-3);
        WriteTrialStart(start);
        // Calling it again keeps the stored start, so the expiry is start plus 14 days rather than
        // now plus 14.
        LicenseService.EnsureTrialStarted();
        Assert.Equal(start.AddDays(14), _license.Current.ExpiresUtc);
    }

    [Fact]
    public void TrialStartedMoreThanFourteenDaysAgoGivesFree()
    {
        // A start 14 days and one minute ago means the trial has ended.
        WriteTrialStart(DateTimeOffset.UtcNow.AddDays(-14).AddMinutes(-1));
        Assert.Same(LicenseInfo.Free, _license.Current);
    }

    /// <summary>
    /// Each case fails a different check: whitespace is empty, zero or two dots is a bad format,
    /// characters outside base64 are corrupt, and a parseable payload whose signature doesn't
    /// verify fails the signature check.
    /// </summary>
    [Theory]
    [InlineData("  ", "Licenza vuota.")]
    [InlineData("abc", "Formato licenza non valido.")]
    [InlineData("a.b.c", "Formato licenza non valido.")]
    [InlineData("@@@.###", "Licenza corrotta (base64 non valido).")]
    [InlineData(null, "Firma della licenza non valida.")]
    public void TryActivateRefusesBadStringsAndWritesNothing(string? licence, string message)
    {
        // null: payload Pro ben formato con una firma che la chiave pubblica non verifica.
        licence ??= Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Tier\":1,\"Email\":\"a@b.it\"}")) + "." +
                    Convert.ToBase64String(new byte[384]);

        // After every refusal, no licence file exists and the tier is not Pro.
        Assert.False(_license.TryActivate(licence, out var error));
        Assert.Equal(message, error);
        Assert.False(File.Exists(AppPaths.LicenseFile));
        Assert.False(_license.IsPro);
    }

    [Fact]
    public void UnverifiedLicenceFileGivesFreeAndDeactivateRemovesIt()
    {
        // A licence file that can't be verified falls back to Free instead of throwing.
        File.WriteAllText(AppPaths.LicenseFile, "e30=.AAAA");
        Assert.Same(LicenseInfo.Free, _license.Current);

        // Deactivate deletes the file even when it held no valid licence.
        _license.Deactivate();
        Assert.False(File.Exists(AppPaths.LicenseFile));
    }
}
