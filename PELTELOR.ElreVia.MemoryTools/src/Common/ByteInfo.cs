/*
 * Holds one byte value together with its area and offset.
 */
namespace PELTELOR.ElreVia.MemoryTools.Common
{
    internal struct ByteInfo
    {
        public ushort area;
        public int offset;
        public byte value;
    }
}
