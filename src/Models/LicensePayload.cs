using System;

namespace Monitile.Core.Models;

/// <summary>Contenuto firmato di una licenza.</summary>
public sealed class LicensePayload
{
    public LicenseTier Tier { get; set; }
    public string? Email { get; set; }
    public DateTimeOffset? ExpiresUtc { get; set; }
}
