/*
 * Passes when the data is empty or its first byte is 0 or 1. Any other value is reported once
 * through Report.
 */
namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    internal class CheckableBool : Checkable
    {
        public CheckableBool(ICheckerContext context, string name, int area, int offset, int size)
            : base(context, name, area, offset, size)
        {
        }

        public override bool Check(byte[] data)
        {
            return data.Length == 0 || data[0] <= 1
                || Report(CheckMessageIDs.WrnSuspiciousBooleanValue, Strings.WrnSuspiciousBooleanValue);
        }
    }
}
