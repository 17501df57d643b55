/*
 * Enumerates Windows release bands from oldest to newest, with open-ended bounds at both ends.
 */
using System.Management;

namespace RendaTor.Common
{
    public enum WindowsVersion
    {
        LowerThenWin7,
        Win7,
        Win8,
        Win81,
        Win10,
        GreaterThenWin10
    }
}
