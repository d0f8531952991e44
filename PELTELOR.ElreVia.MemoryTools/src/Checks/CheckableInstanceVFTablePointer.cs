/*
 * Reads an instance's table pointer. It passes only when the pointer is non-zero and some variable
 * at that address has a name ending in VFTABLE__ followed by the expected signature id.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
    /// An instance's __VFTABLEPOINTER must point to the start of its class's VFTABLE.
    /// </summary>
    internal class CheckableInstanceVFTablePointer : Checkable
    {
        /// <summary>
        /// At most nine digits are captured, so int.Parse in IdsAt cannot overflow. Example: a name
        /// such as X_VFTABLE__42 yields the id 42.
        /// </summary>
        static readonly Regex VFTablePattern = new Regex(@"VFTABLE__(?<id>\d{1,9})$");

        readonly int _pointerSize;
        readonly int _signatureId;

        public CheckableInstanceVFTablePointer(ICheckerContext context, string name, int area, int offset, int size,
            int pointerSize, int signatureId)
            : base(context, name, area, offset, size)
        {
            _pointerSize = pointerSize;
            _signatureId = signatureId;
        }

        public override bool Check(byte[] data)
        {
            var address = Read(data, 0, _pointerSize);
            return address != 0 && IdsAt(VFTablePattern, address).Contains(_signatureId)
                || Report(CheckMessageIDs.WrnInvalidInstanceVFTablePointer, Strings.WrnInvalidInstanceVFTablePointer);
        }
    }
}
