using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableSubRangeType : Checkable
    {
        readonly bool _boundsKnown;
        readonly long _lower;
        readonly long _upper;

        public CheckableSubRangeType(ICheckerContext context, string name, int area, int offset, int size,
            ISubrangeType2 type, IScope5 scope)
            : base(context, name, area, offset, size)
        {
            _boundsKnown = TryGetInteger(type.LowerBound, scope, out _lower) && TryGetInteger(type.UpperBound, scope, out _upper);
        }

        public override bool Check(byte[] data)
        {
            var raw = Read(data, 0, Size);
            // a negative lower bound implies a signed base type
            bool inRange = !_boundsKnown || (_lower < 0
                ? SignExtend(raw, Size) >= _lower && SignExtend(raw, Size) <= _upper
                : raw >= (ulong)_lower && raw <= (ulong)_upper);
            return inRange || Report(CheckMessageIDs.WrnSubrangeNotInRange, Strings.WrnSubrangeNotInRange);
        }
    }
}
