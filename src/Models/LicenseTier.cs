/*
 * Licence levels; LicenseInfo.IsPro is true only for Pro.
 */
namespace Monitile.Core.Models;

public enum LicenseTier
{
    Free,
    Pro,
}
