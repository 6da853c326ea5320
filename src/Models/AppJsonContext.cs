using System.Text.Json.Serialization;

namespace Monitile.Core.Models;

/// <summary>Serializzazione JSON generata a compile time per i file in AppPaths.Root e per le licenze.</summary>
[JsonSerializable(typeof(AppSettings))]
[JsonSerializable(typeof(Workspace))]
[JsonSerializable(typeof(TrialState))]
[JsonSerializable(typeof(LicensePayload))]
public partial class AppJsonContext : JsonSerializerContext
{
}
