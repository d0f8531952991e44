/*
 * Accepts a null interface reference. Any other reference must point at a variable named
 * __INTERFACEPOINTER__ followed by an id that either equals the interface id or, according to the
 * context, implements it. Everything else is reported.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
    /// An interface reference must point to the __INTERFACEPOINTER__ entry of an instance whose
    /// class implements the interface.
    /// </summary>
    internal class CheckableInterfacePointer : Checkable
    {
        const string InterfacePointerPrefix = "__INTERFACEPOINTER__";
        /// <summary>
        /// The pattern is anchored at both ends, unlike the prefix test, so only names that are
        /// exactly the prefix plus up to nine digits yield ids.
        /// </summary>
        static readonly Regex InterfacePointerPattern = new Regex("^" + InterfacePointerPrefix + @"(?<id>\d{1,9})$");

        readonly int _pointerSize;
        readonly int _interfaceId;

        public CheckableInterfacePointer(ICheckerContext context, string name, int area, int offset, int size,
            int pointerSize, int interfaceId)
            : base(context, name, area, offset, size)
        {
            _pointerSize = pointerSize;
            _interfaceId = interfaceId;
        }

        public override bool Check(byte[] data)
        {
            var address = Read(data, 0, _pointerSize);
            // The prefix test runs first and skips the id lookup when no variable at the address
            // carries the prefix.
            return address == 0
                || Context.HasVariableWithNamePrefixAt(InterfacePointerPrefix, address)
                    && IdsAt(InterfacePointerPattern, address).Any(id => id == _interfaceId || Context.InstanceImplementsInterface(id, _interfaceId))
                || Report(CheckMessageIDs.WrnInterfacePointerNotPointingToInterfacePointerEntryInFB,
                    Strings.WrnInterfacePointerNotPointingToInterfacePointerEntryInFB);
        }
    }
}
