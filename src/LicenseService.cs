/*
 * Decides whether Pro features are unlocked, from a signed license file or, failing that, a
 * time-limited trial. A license string is two base64 parts joined by a dot: a JSON payload and an
 * RSA SHA-256 PKCS#1 signature, which is checked against the embedded public key. Only a verified,
 * unexpired Pro payload is accepted, and TryActivate stores it. Current re-reads and re-verifies
 * the file on every access, then falls back to the trial and then to the free tier. The trial
 * start is written once and never rewritten, so the trial ends 14 days after it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Monitile.Core.Localization;
using Monitile.Core.Logging;
using Monitile.Core.Models;

namespace Monitile.Core.Services;

/// <summary>
/// Sblocco Pro con licenza firmata offline. Modello: payload JSON firmato con chiave
/// privata RSA (SHA-256, PKCS#1); qui è incorporata SOLO la chiave pubblica.
/// Scadenza opzionale: senza data la licenza è perpetua.
/// </summary>
public sealed class LicenseService
{
    // Chiave pubblica RSA in formato DER/SPKI (base64). La chiave privata non è nel programma.
    private const string PublicKeySpkiBase64 =
        "MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEA3/BoLReO7oSaLbfeFLLiKjTjrCW3qXlgiJoa4yqk" +
        "gQuUo8RkqSolHqeKvgeMzmq3m7UBNIFRBKao2vtKRAf3MbUOKROws+ndGuh5Y2a729hxfo8FqU+LIaA0gXEd" +
        "7FVhJgyacn3ICYshQV6s44N4FRVhG6dNLYieUoKSb/gj+ruL0P+O4elSueZUHGg+O1Fw/9+Vmo7bpZdubQCu" +
        "5GHa+B1IbnahxsygFlAuYnAzYVjMlotEDsluOnOq2mxPmcyYmueX4sdm+hpyFt5/MwgQtoZZzg/9GoDbrNHl" +
        "y7wQGBNfyiqeOdKc/li1zoa/Gped7jGvBSTNEwpbDt0AOP4/IYRRe0AQ/7tOgBxHU/ORFrtzRnQ8mau/1+BY" +
        "vEqEe3XxpIvGXl6ihY04sH7us6GS8c0jEMrkaSiernTUOqGmDE3xFY1g9YGTrTC7J4q1QPr6esoUqLLk7RCW" +
        "LSJLCnLDq/7Q1Gle21sET+X0r6Jdrx6ksBDAM/trnDArTQTY541dAgMBAAE=";

    /// <summary>Prova gratuita a tempo: tutte le funzioni Pro, data di inizio salvata in %LocalAppData%.</summary>
    public const int TrialDays = 14;

    /// <summary>
    /// Each read hits the disk and re-runs signature verification, so reading IsPro several times
    /// repeats that work.
    /// </summary>
    public LicenseInfo Current => LoadFromDisk();

    public bool IsPro => Current.IsPro;

    /// <summary>Fine della prova; null se la prova non è mai iniziata.</summary>
    public DateTimeOffset? TrialEndsUtc
    {
        get
        {
            var start = ReadTrialStart();
            // A start three days ago gives an end eleven days from now.
            return start is null ? null : start.Value.AddDays(TrialDays);
        }
    }

    /// <summary>Data di inizio della prova: creata al primo avvio e fissata per sempre.
    /// Best effort offline.</summary>
    public static void EnsureTrialStarted()
    {
        try
        {
            // An existing file is never overwritten, even if it is unreadable; this keeps the
            // start date fixed.
            if (File.Exists(AppPaths.TrialFile)) return;
            AppPaths.EnsureCreated();
            var json = JsonSerializer.Serialize(new TrialState { StartedUtc = DateTimeOffset.UtcNow }, AppJsonContext.Default.TrialState);
            File.WriteAllText(AppPaths.TrialFile, json);
            Log.Info($"Periodo di prova avviato: {TrialDays} giorni.");
        }
        catch (Exception ex)
        {
            Log.Error("Avvio del periodo di prova fallito", ex);
        }
    }

    private static DateTimeOffset? ReadTrialStart()
    {
        try
        {
            if (!File.Exists(AppPaths.TrialFile)) return null;
            var state = JsonSerializer.Deserialize(File.ReadAllText(AppPaths.TrialFile), AppJsonContext.Default.TrialState);
            // A missing or default start date counts as no trial, so TrialInfo returns the free
            // tier.
            if (state is null || state.StartedUtc == default) return null;
            // Data nel futuro (orologio manomesso) = la prova parte da adesso.
            var now = DateTimeOffset.UtcNow;
            // A start date later than now is clamped to now, so a future date cannot extend the
            // trial beyond 14 days from the present.
            return state.StartedUtc > now ? now : state.StartedUtc;
        }
        catch (Exception ex)
        {
            Log.Error("Lettura del periodo di prova fallita", ex);
            return null;
        }
    }

    private static LicenseInfo TrialInfo()
    {
        var start = ReadTrialStart();
        var end = start?.AddDays(TrialDays);
        // Pro is granted only while the end is strictly in the future; a start exactly 14 days ago
        // gives end equal to now, so the result is Free.
        if (end is not null && end > DateTimeOffset.UtcNow)
            return new LicenseInfo { Tier = LicenseTier.Pro, IsTrial = true, ExpiresUtc = end };
        return LicenseInfo.Free;
    }

    public bool TryActivate(string licenseString, out string error)
    {
        // The string is verified before anything is written, so a rejected string never replaces a
        // stored license.
        if (!TryVerify(licenseString, out var info, out error))
            return false;
        try
        {
            AppPaths.EnsureCreated();
            // It is stored trimmed, and TryVerify trims again on load, so surrounding whitespace
            // has no effect.
            File.WriteAllText(AppPaths.LicenseFile, licenseString.Trim());
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Salvataggio licenza fallito", ex);
            error = Strings.T("Impossibile salvare la licenza su disco.");
            return false;
        }
    }

    public void Deactivate()
    {
        try
        {
            // After removal, Current falls back to the trial if it is still running, or to Free.
            if (File.Exists(AppPaths.LicenseFile)) File.Delete(AppPaths.LicenseFile);
        }
        catch (Exception ex)
        {
            Log.Error("Rimozione licenza fallita", ex);
        }
    }

    private static LicenseInfo LoadFromDisk()
    {
        try
        {
            // A file that fails verification is left on disk and ignored, not deleted.
            if (File.Exists(AppPaths.LicenseFile) &&
                TryVerify(File.ReadAllText(AppPaths.LicenseFile), out var info, out _))
                return info;
        }
        catch (Exception ex)
        {
            Log.Error("Lettura licenza fallita", ex);
        }
        // Nessuna licenza o licenza invalida → prova (se in corso), altrimenti gratis.
        return TrialInfo();
    }

    /// <summary>Formato: base64(payload JSON) + "." + base64(firma RSA). Invalida per QUALSIASI errore di parsing/crypto.</summary>
    private static bool TryVerify(string licenseString, out LicenseInfo info, out string error)
    {
        info = LicenseInfo.Free;
        error = string.Empty;
        if (string.IsNullOrWhiteSpace(licenseString))
        {
            error = Strings.T("Licenza vuota.");
            return false;
        }
        // Any extra dot yields more than two parts and is rejected.
        var parts = licenseString.Trim().Split('.');
        if (parts.Length != 2)
        {
            error = Strings.T("Formato licenza non valido.");
            return false;
        }
        byte[] data, sig;
        try
        {
            data = Convert.FromBase64String(parts[0]);
            sig = Convert.FromBase64String(parts[1]);
        }
        catch
        {
            error = Strings.T("Licenza corrotta (base64 non valido).");
            return false;
        }
        try
        {
            using var rsa = System.Security.Cryptography.RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKeySpkiBase64), out _);
            // The signature covers the decoded payload bytes, not the base64 text.
            if (!rsa.VerifyData(data, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                error = Strings.T("Firma della licenza non valida.");
                return false;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Verifica firma licenza fallita", ex);
            error = Strings.T("Verifica della licenza fallita.");
            return false;
        }
        LicensePayload? payload;
        try
        {
            // The payload is parsed only after the signature matches, so unsigned content never
            // reaches the deserializer.
            payload = JsonSerializer.Deserialize(data, AppJsonContext.Default.LicensePayload);
        }
        catch
        {
            error = Strings.T("Contenuto della licenza illeggibile.");
            return false;
        }
        // A correctly signed payload with any tier other than Pro is still rejected.
        if (payload is null || payload.Tier != LicenseTier.Pro)
        {
            error = Strings.T("Licenza non valida.");
            return false;
        }
        // Expiry is exclusive: a time equal to now already counts as expired, and a null expiry
        // means perpetual.
        if (payload.ExpiresUtc is { } exp && exp <= DateTimeOffset.UtcNow)
        {
            error = $"Licenza scaduta il {payload.ExpiresUtc:d}.";
            return false;
        }
        // IsTrial keeps its default here, which separates a real license from the trial info.
        info = new LicenseInfo
        {
            Tier = payload.Tier,
            Email = payload.Email,
            ExpiresUtc = payload.ExpiresUtc,
        };
        return true;
    }
}
