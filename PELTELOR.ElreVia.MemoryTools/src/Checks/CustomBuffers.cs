using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    class CustomBuffers
    {
        LList<Tuple<ulong, ulong>> _customBuffersOffsetAndSize = new LList<Tuple<ulong,ulong>>();
        
        public void Add(ulong address, ulong size)
        {
            _customBuffersOffsetAndSize.Add(new Tuple<ulong, ulong>(address, size));
        }

        public bool IsBufferAddress(ulong address)
        {
            foreach (var offsetAndSize in _customBuffersOffsetAndSize)
            {
                var offset = offsetAndSize.Item1;
                var size = offsetAndSize.Item2;

                if (address >= offset && address < offset + size)
                    return true;
            }

            return false;
        }
    }
}
