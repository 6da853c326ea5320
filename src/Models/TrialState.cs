using System;

namespace Monitile.Core.Models;

/// <summary>trial.json: inizio della prova gratuita.</summary>
public sealed class TrialState
{
    public DateTimeOffset StartedUtc { get; set; }
}
