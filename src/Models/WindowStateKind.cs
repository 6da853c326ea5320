/*
 * Window show state; WindowEnumerator maps any ShowCmd other than 2 or 3 to Normal.
 */
namespace Monitile.Core.Models;

public enum WindowStateKind
{
    Normal,
    Minimized,
    Maximized,
}
