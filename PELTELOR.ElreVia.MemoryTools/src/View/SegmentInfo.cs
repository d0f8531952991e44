namespace PELTELOR.ElreVia.MemoryTools.View {
	using System;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Utilities;

	/// <summary>
	/// A memory segment
	/// </summary>
	internal class SegmentInfo {
		/// <summary>
		/// The segment type
		/// </summary>
		public SegmentType SegmentType { get; internal set; }
		/// <summary>
		/// The info name
		/// </summary>
		/// <remarks>
		/// Used for the display on the memory view
		/// </remarks>
		public string Name { get; private set; }
		/// <summary>
		/// The Data Type, if this segment is data. Null if its code
		/// </summary>
		public ICompiledType4 DataType { get; internal set; }

		/// <summary>
		/// The size of the segment inside the memory view
		/// </summary>
		public ulong SegmentSize { get; private set; }

		/// <summary>
		/// The real size
		/// </summary>
		public ulong RealSize { get; private set; }
		
		/// <summary>
		/// The start address
		/// </summary>
		public ulong StartAddress { get; private set; }

		/// <summary>
		/// Represents potential suspicious areas
		/// </summary>
		public bool IsSuspicious { get; set; }

		/// <summary>
		/// The end address
		/// </summary>
		public ulong EndAddress {
			get {
				return StartAddress + RealSize - 1;
			}
		}

		public string SegmentTypeName {
			get {
				switch (SegmentType) {
					case SegmentType.Data:
						return Strings.DataLabel;
					case SegmentType.Code:
						return Strings.CodeLabel;
					default:
						break;
				}
				return null;
			}
		}

		public SegmentInfo(SegmentType type, string name, ulong segmentSize, ulong startAddress, ulong realSize, ICompiledType4 dataType = null) {
			SegmentType = type;
			this.Name = name;
			SegmentSize = segmentSize;
			RealSize = realSize;
			StartAddress = startAddress;
			if (type == SegmentType.Data) {
				DataType = dataType;
			}
		}

	}
}
