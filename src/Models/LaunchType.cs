/*
 * Selects whether LaunchInfo relaunches through ExePath or through Aumid.
 */
namespace Monitile.Core.Models;

public enum LaunchType
{
    Exe,
    Aumid,
}
