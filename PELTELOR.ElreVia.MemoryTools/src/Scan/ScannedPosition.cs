/*
 * Immutable area-and-offset pair for one scan hit, with two display forms.
 */
using System;
using PELTELOR.ElreVia.MemoryTools.Common;

namespace PELTELOR.ElreVia.MemoryTools.Scan
{
	public class ScannedPosition
	{
		public ScannedPosition(Int32 areaId, UInt64 offset)
		{
			AreaId = areaId;
			Offset = offset;
		}

		public Int32 AreaId { get; }
		public UInt64 Offset { get; }

		/// <summary>
		/// The plain form prints the offset as uppercase hex, while the overload uses the address
		/// format for the given pointer size.
		/// </summary>
		public override String ToString() => String.Format(Strings.AddressText, AreaId, Offset.ToString("X"));

		public String ToString(Int32 pointerSize) => String.Format(Strings.AddressText, AreaId, String.Format(Common.Utilities.GetAddressFormat(pointerSize), Offset));
	}
}
