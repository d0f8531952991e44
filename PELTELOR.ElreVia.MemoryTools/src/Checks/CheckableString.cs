/*
 * Requires a zero byte within the first Size bytes, capped at the data length. Empty data has no
 * terminator and is reported.
 */
using System;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableString : Checkable
    {
        public CheckableString(ICheckerContext context, string name, int area, int offset, int size)
            : base(context, name, area, offset, size)
        {
        }

        public override bool Check(byte[] data)
        {
            return Array.IndexOf(data, (byte)0, 0, Math.Min(Size, data.Length)) >= 0
                || Report(CheckMessageIDs.WrnStringNotTerminated, Strings.WrnStringNotTerminated);
        }
    }
}
