/*
 * Extends the data pointer check after alignment and validity have passed: the target address must
 * hold a variable whose type the context finds compatible with the base type.
 */
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableTypedDataPointer : CheckableDataPointer
    {
        readonly ICompiledType2 _baseType;
        readonly IScope2 _scope;

        public CheckableTypedDataPointer(ICheckerContext context, string name, int area, int offset, int size,
            int granularity, ICompiledType2 baseType, IScope2 scope, bool dataIsInCode)
            : base(context, name, area, offset, size, granularity, dataIsInCode)
        {
            _baseType = baseType;
            _scope = scope;
        }

        /// <summary>
        /// Unless DataIsInCode, a target where no variable is known cannot be judged and passes.
        /// </summary>
        protected override bool CheckTarget(ulong address)
        {
            // With DataIsInCode set, an address where no variable is known fails as well, instead
            // of passing unjudged.
            return Context.HasCompatibleTypeAt(_scope, _baseType, address)
                || !DataIsInCode && !Context.GetVariablesAt(address).Any()
                || Report(CheckMessageIDs.WrnPointerNotPointingToType, Strings.WrnPointerNotPointingToType);
        }
    }
}
