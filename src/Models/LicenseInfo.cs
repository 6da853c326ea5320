using System;

namespace Monitile.Core.Models;

/// <summary>Stato della licenza in uso: licenza attivata, prova in corso o gratis.</summary>
public sealed class LicenseInfo
{
    public static LicenseInfo Free { get; } = new();

    public LicenseTier Tier { get; init; } = LicenseTier.Free;
    public bool IsTrial { get; init; }
    public string? Email { get; init; }

    /// <summary>Null = perpetua.</summary>
    public DateTimeOffset? ExpiresUtc { get; init; }

    public bool IsPro => Tier == LicenseTier.Pro;
}
