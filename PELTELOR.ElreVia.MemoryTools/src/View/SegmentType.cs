/*
 * Kind of a memory segment: data, code, or not known.
 */
namespace PELTELOR.ElreVia.MemoryTools.View
{
    internal enum SegmentType
    {
        Unknown,
        Data,
        Code
    }
}
