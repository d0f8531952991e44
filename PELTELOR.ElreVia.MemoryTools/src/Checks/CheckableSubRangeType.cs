/*
 * Checks that a subrange variable lies within its declared bounds. The comparison is signed or
 * unsigned depending on the sign of the lower bound.
 */
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableSubRangeType : Checkable
    {
        readonly long _lower;
        readonly long _upper;

        public CheckableSubRangeType(ICheckerContext context, string name, int area, int offset, int size,
            ISubrangeType2 type, IScope5 scope)
            : base(context, name, area, offset, size)
        {
            _lower = type.LowerBound;
            _upper = type.UpperBound;
        }

        public override bool Check(byte[] data)
        {
            var raw = Read(data, 0, Size);
            // a negative lower bound implies a signed base type, otherwise bounds and value are unsigned
            bool inRange;
            if (_lower < 0)
            {
                // Sign-extends a value shorter than 8 bytes when its top bit is set. Example: Size
                // 1 and raw 0xFF become -1 through the OR with ~0xFF.
                var value = Size >= 8 || (raw & (1UL << (8 * Size - 1))) == 0 ? (long)raw : (long)(raw | ~Mask(Size));
                inRange = value >= _lower && value <= _upper;
            }
            else
            {
                // Both bounds are cast to unsigned here, since the lower bound is known not to be
                // negative.
                inRange = raw >= (ulong)_lower && raw <= (ulong)_upper;
            }
            return inRange || Report(CheckMessageIDs.WrnSubrangeNotInRange, Strings.WrnSubrangeNotInRange);
        }
    }
}
