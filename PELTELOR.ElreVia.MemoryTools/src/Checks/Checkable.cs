using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
    /// Base of all memory constraints. Data larger than one read chunk is collected chunk by chunk
    /// and checked as a whole unless a subclass checks chunks itself.
    /// </summary>
    internal abstract class Checkable : ICheckableByChunk
    {
        byte[] _collected;
        bool _reported;

        protected Checkable(ICheckerContext context, string name, int area, int offset, int size)
        {
            Context = context;
            Name = name;
            Area = area;
            Offset = offset;
            Size = size;
        }

        public ICheckerContext Context { get; }

        public string Name { get; }

        public int Area { get; }

        public int Offset { get; }

        public int Size { get; }

        public abstract bool Check(byte[] data);

        public virtual bool? CheckChunk(byte[] data, int chunkOffset)
        {
            if (data.Length == 0)
                return true;
            if (_collected == null)
                _collected = new byte[Size];
            Array.Copy(data, 0, _collected, chunkOffset, Math.Min(data.Length, Size - chunkOffset));
            if (chunkOffset + data.Length < Size)
                return null;
            var all = _collected;
            _collected = null;
            return Check(all);
        }

        public static ulong GetPointerAddress(byte[] data, int offset, int pointerSize, ByteOrder byteOrder)
        {
            if (pointerSize < 1 || pointerSize > 8)
                throw new ArgumentOutOfRangeException(nameof(pointerSize));
            ulong value = 0;
            for (int i = 0; i < pointerSize; i++)
                value |= (ulong)data[offset + i] << (8 * (byteOrder == ByteOrder.Intel ? i : pointerSize - 1 - i));
            return value;
        }

        /// <summary>
        /// Reads an unsigned value of up to 8 bytes in the target's byte order.
        /// </summary>
        protected ulong Read(byte[] data, int offset, int size)
        {
            return GetPointerAddress(data, offset, Math.Min(Math.Min(size, 8), data.Length - offset), Context.ByteOrder);
        }

        protected static ulong Mask(int size)
        {
            return size >= 8 ? ulong.MaxValue : (1UL << (8 * size)) - 1;
        }

        /// <summary>
        /// The ids encoded in the names of the variables located at the address.
        /// </summary>
        protected IEnumerable<int> IdsAt(Regex namePattern, ulong address)
        {
            return Context.GetVariablesAt(address).Select(v => namePattern.Match(v.Name)).Where(m => m.Success)
                .Select(m => int.Parse(m.Groups["id"].Value));
        }

        /// <summary>
        /// Reports the finding once for this item; returns false as the result of the check.
        /// </summary>
        protected bool Report(CheckMessageIDs id, string warning)
        {
            if (!_reported)
            {
                _reported = true;
                Messages.Warning(id, string.Format("{0} {1} {2} {3} {4}:0x{5:X}",
                    warning, Strings.ForEntry, Name, Strings.AtAreaOffset, Area, Offset), Area, Offset, Size);
            }
            return false;
        }
    }
}
