/*
 * Reads the pointer held in an instance's interface entry. It passes when the pointer is non-zero
 * and lands on a variable named VFTABLE__ plus an id that equals or implements the given id.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
    /// An instance's __INTERFACEPOINTER__ entry must point into the VFTABLE of the given class or of
    /// a class derived from it.
    /// </summary>
    internal class CheckableVFTablePointer : Checkable
    {
        /// <summary>
        /// The optional [n] suffix accepts a pointer to an element inside a table, such as
        /// VFTABLE__7[2], as well as one to its start.
        /// </summary>
        static readonly Regex VFTableOrEntryPattern = new Regex(@"VFTABLE__(?<id>\d{1,9})(\[\d+\])?$");

        readonly int _pointerSize;
        readonly int _interfaceId;

        public CheckableVFTablePointer(ICheckerContext context, string name, int area, int offset, int size,
            int pointerSize, int interfaceId)
            : base(context, name, area, offset, size)
        {
            _pointerSize = pointerSize;
            _interfaceId = interfaceId;
        }

        public override bool Check(byte[] data)
        {
            var address = Read(data, 0, _pointerSize);
            return address != 0
                    && IdsAt(VFTableOrEntryPattern, address).Any(id => id == _interfaceId || Context.InstanceImplementsInterface(id, _interfaceId))
                || Report(CheckMessageIDs.WrnVFTablePointerInvalid, Strings.WrnVFTablePointerInvalid);
        }
    }
}
