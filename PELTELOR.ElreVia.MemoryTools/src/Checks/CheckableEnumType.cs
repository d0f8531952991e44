/*
 * Checks that an enumeration variable holds one of its enumerator values, each masked to the
 * variable's size. The constructor walks the enumerators in order to build the value set. If any
 * initial value is not an integer literal, the set stays null and every check passes.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableEnumType : Checkable
    {
        /// <summary>
        /// the enumeration's values cut to the variable's size; null if they are unknown
        /// </summary>
        readonly HashSet<ulong> _values;

        public CheckableEnumType(ICheckerContext context, string name, int area, int offset, int size,
            ICompiledType4 type, ISignature enumSign, IScope5 scope)
            : base(context, name, area, offset, size)
        {
            // Without a signature the set stays null, and Check accepts any value.
            if (enumSign == null)
                return;
            _values = new HashSet<ulong>();
            long value = 0;
            foreach (var enumerator in enumSign.All)
            {
                // an enumerator without initial value follows its predecessor
                if (enumerator.Initial != null && !TryGetInteger(enumerator.Initial, scope, out value))
                {
                    _values = null;
                    return;
                }
                // Masking matches the unsigned Read in Check. Example: -1 in a 2-byte variable is
                // stored as 0xFFFF.
                _values.Add((ulong)value & Mask(size));
                // Example: A := 5, B, C gives the values 5, 6 and 7.
                value++;
            }
        }

        static bool TryGetInteger(IExpression expression, IScope scope, out long value)
        {
            var literal = expression.Literal(scope);
            value = 0;
            if (literal == null)
                return false;
            if (literal.KindOf == KindOfLiteral.Signed)
                value = literal.SignedLong;
            else if (literal.KindOf == KindOfLiteral.Unsigned)
                value = (long)literal.UnsignedLong;
            else
                return false;
            return true;
        }

        public override bool Check(byte[] data)
        {
            // An enumeration with no enumerators also passes.
            return _values == null || _values.Count == 0 || _values.Contains(Read(data, 0, Size))
                || Report(CheckMessageIDs.WrnEnumValueNotInRange, Strings.WrnEnumValueNotInRange);
        }
    }
}
