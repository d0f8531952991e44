/*
 * Keeps a list of address ranges and answers whether an address falls inside any of them by a
 * linear scan.
 */
using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    class CustomBuffers
    {
        LList<Tuple<ulong, ulong>> _buffersAddressAndSize = new LList<Tuple<ulong,ulong>>();
        
        public void Add(ulong address, ulong size)
        {
            _buffersAddressAndSize.Add(new Tuple<ulong, ulong>(address, size));
        }

        public bool IsBufferAddress(ulong address)
        {
            foreach (var addressAndSize in _buffersAddressAndSize)
            {
                var start = addressAndSize.Item1;
                var size = addressAndSize.Item2;

                // Ranges are half-open: address 0x1000 with size 0x10 covers 0x1000 to 0x100F, and
                // a size of 0 matches nothing.
                if (address >= start && address < start + size)
                    return true;
            }

            return false;
        }
    }
}
