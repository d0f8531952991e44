/*
 * Validates a pointer read at the target's pointer size. A null pointer and custom buffer
 * addresses pass. Otherwise the address must be aligned to the granularity and must be valid
 * before CheckTarget, which subclasses override, judges what it points to.
 */
using System;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableDataPointer : Checkable
    {
        readonly int _granularity;

        public CheckableDataPointer(ICheckerContext context, string name, int area, int offset, int size,
            int granularity, bool dataIsInCode)
            : base(context, name, area, offset, size)
        {
            // A granularity of 0 or less becomes 1, so the modulo never divides by zero and every
            // address then counts as aligned.
            _granularity = Math.Max(1, granularity);
            DataIsInCode = dataIsInCode;
        }

        /// <summary>
        /// the compile information describes all data the pointer may reference
        /// </summary>
        protected bool DataIsInCode { get; }

        public override bool Check(byte[] data)
        {
            var address = Read(data, 0, Context.PointerSize);
            // custom buffers take precedence over the automatic pointer checks
            if (address == 0 || Context.IsBufferAddress(address))
                return true;
            // Example: granularity 4 rejects 0x1002 and accepts 0x1004.
            if (address % (ulong)_granularity != 0)
                return Report(CheckMessageIDs.WrnPointerNotAligned, Strings.WrnPointerNotAligned);
            if (!Context.IsValidAddress(address))
                return Report(CheckMessageIDs.WrnPointerNoValidAddress, Strings.WrnPointerNoValidAddress);
            return CheckTarget(address);
        }

        protected virtual bool CheckTarget(ulong address)
        {
            return true;
        }
    }
}
