/*
 * Looks for a two-byte zero at even offsets within both Size and the data, read in the target byte
 * order. If none is found, including on empty data, the string is reported as unterminated.
 */
using System;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableWString : Checkable
    {
        public CheckableWString(ICheckerContext context, string name, int area, int offset, int size)
            : base(context, name, area, offset, size)
        {
        }

        public override bool Check(byte[] data)
        {
            for (int i = 0; i + 1 < Math.Min(Size, data.Length); i += 2)
            {
                if (Read(data, i, 2) == 0)
                    return true;
            }
            return Report(CheckMessageIDs.WrnStringNotTerminated, Strings.WrnStringNotTerminated);
        }
    }
}
