/*
 * Flags for which halves of a byte changed; both can combine.
 */
using System;

namespace PELTELOR.ElreVia.MemoryTools.View
{
    [Flags]
    internal enum NibbleChanged
    {
        None = 0,
        Higher = 1,
        Lower = 2,
    }
}
