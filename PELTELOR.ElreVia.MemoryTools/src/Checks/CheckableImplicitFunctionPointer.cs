/*
 * Requires the pointer read at the entry to equal a fixed expected address. The expected address
 * is masked to the target's pointer size, so a 64-bit value compares correctly with a 4-byte
 * pointer.
 */
namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableImplicitFunctionPointer : Checkable
    {
        readonly ulong _expectedAddress;

        public CheckableImplicitFunctionPointer(ICheckerContext context, string name, int area, int offset, int size,
            ulong expectedAddress)
            : base(context, name, area, offset, size)
        {
            _expectedAddress = expectedAddress;
        }

        public override bool Check(byte[] data)
        {
            return Read(data, 0, Context.PointerSize) == (_expectedAddress & Mask(Context.PointerSize))
                || Report(CheckMessageIDs.WrnImplicitFunctionPointerAddressMismatch, Strings.WrnImplicitFunctionPointerAddressMismatch);
        }
    }
}
