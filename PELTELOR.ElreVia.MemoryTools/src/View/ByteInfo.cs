using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.MemoryTools.View
{
    internal struct ByteInfo
    {
        /// <summary>
        /// Area ID
        /// </summary>
        public ushort area;

        /// <summary>
        /// offset of the data packet in the area
        /// </summary>
        public int offset;

        /// <summary>
        /// the value of the memory
        /// </summary>
        public byte value;
    }
}
