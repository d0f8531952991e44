/*
 * Compares each resolvable slot of a class's virtual function table with the absolute code address
 * of its method. The constructor gets the table from the active application's compile context. It
 * records a slot offset and an expected address for each method with a known code location, and
 * skips the others. Check then compares only the recorded slots, so an empty list always passes.
 */
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    /// <summary>
    /// Each slot of a class's VFTABLE must hold the code address of the method assigned to it.
    /// </summary>
    internal class CheckableVFTable : Checkable
    {
        /// <summary>
        /// offset of a slot in the table and the code address expected there
        /// </summary>
        readonly List<KeyValuePair<int, ulong>> _slots = new List<KeyValuePair<int, ulong>>();

        public CheckableVFTable(ICheckerContext context, string name, int area, int offset, int size, ISignature vftableSign)
            : base(context, name, area, offset, size)
        {
            var comcon = APEnvironment.LanguageModelMgr.GetCompileContext(Common.Utilities.ActiveApp) as ICompileContext10;
            var vftable = comcon == null ? null : comcon.GetVirtualFunctionTable(vftableSign.Id);
            if (vftable == null)
                return;
            var methodIds = vftable.MethodIds;
            // Slots stop where the next pointer would run past Size. Example: 8-byte pointers and
            // Size 20 take slots 0 and 1 only.
            for (int i = 0; i < methodIds.Length && (i + 1) * context.PointerSize <= size; i++)
            {
                var pou = methodIds[i] < 0 ? null : comcon.GetCompiledPOUById(methodIds[i]);
                var location = pou == null || pou.CompiledCode == null ? null : pou.CompiledCode.Location;
                // A negative id, a missing POU or code location, or a negative area records no
                // slot, so that slot is never compared.
                if (location != null && location.Area >= 0)
                {
                    _slots.Add(new KeyValuePair<int, ulong>(i * context.PointerSize,
                        context.GetAbsoluteAddress(location.Area, location.Offset) & Mask(context.PointerSize)));
                }
            }
        }

        public override bool Check(byte[] data)
        {
            return _slots.All(slot => Read(data, slot.Key, Context.PointerSize) == slot.Value)
                || Report(CheckMessageIDs.WrnVFTableInconsistent, Strings.WrnVFTableInconsistent);
        }
    }
}
