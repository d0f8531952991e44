namespace PELTELOR.ElreVia.MemoryTools.View {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.MemoryTools.Common;

	/// <summary>
	/// Collects some Memory Data
	/// </summary>
	internal class LocationMetaData {
		
		private LSortedList<ulong, SegmentInfo> _segments = new LSortedList<ulong, SegmentInfo>();
		private string _addressFormat;

		/// <summary>
		/// Chechs, if an area is located in the memory view.
		/// </summary>
		/// <param name="memViewAreaIndex">The area of the memory view.</param>
		/// <param name="memViewStart">The start of the memory view.</param>
		/// <param name="memViewSize">The size of the memory view.</param>
		/// <param name="segmentAreaIndex">The area of the segment.</param>
		/// <param name="segmentStart">The start of the segment.</param>
		/// <param name="segmentSize">The size of the segment.</param>
		private static bool IsLocatedInMemoryView(int memViewAreaIndex, ulong memViewStart, ulong memViewSize, int segmentAreaIndex, ref ulong segmentStart, ref ulong segmentSize) {
			if (memViewAreaIndex != segmentAreaIndex) return false;
			ulong memViewEnd = memViewStart + memViewSize - 1;
			if (segmentStart > memViewEnd) return false;
			ulong segmentEnd = segmentStart + segmentSize - 1;
			if (segmentEnd < memViewStart) return false;
			if (segmentStart < memViewStart) {
				ulong diff = memViewStart - segmentStart;
				segmentStart = memViewStart;
				segmentSize = segmentSize - diff;
			}
			if (memViewEnd < segmentEnd) {
				segmentEnd = memViewEnd;
				segmentSize = segmentEnd - segmentStart + 1;
			}
			return true;
		}
		
		/// <summary>
		/// Chechs, if a compiled POU is located in the memory view
		/// </summary>
		/// <param name="memViewAreaIndex">The area of the memory view.</param>
		/// <param name="memViewStart">The start of the memory view.</param>
		/// <param name="memViewSize">The size of the memory view.</param>
		/// <param name="cpou">The cpou.</param>
		/// <param name="segmentStart">The start of the segment.</param>
		/// <param name="segmentSize">The size of the segment.</param>
		private static bool IsLocatedInMemoryView (int memViewAreaIndex, ulong memViewStart, ulong memViewSize, ICompiledPOU cpou, out ulong segmentStart, out ulong segmentSize) {
			segmentStart = (ulong)long.MaxValue;
			segmentSize = 0;
			if (cpou == null || cpou.CompiledCode == null) return false;
			IDataLocation loc = cpou.CompiledCode.Location;
			if (loc == null) return false;
			segmentStart = (ulong)loc.Offset;
			segmentSize = (ulong)cpou.CompiledCode.CodeSize;
			return IsLocatedInMemoryView(memViewAreaIndex, memViewStart, memViewSize, loc.Area, ref segmentStart, ref segmentSize);
		}

		/// <summary>
		/// Checks if the referenced item is in the memory view
		/// </summary>
		/// <param name="memViewArea">Memory view area index</param>
		/// <param name="areaStart">Real start of the memory view area</param>
		/// <param name="memViewStart">Memory view start inside the real memory area</param>
		/// <param name="memViewSize">Memory view size</param>
		/// <param name="baseAreaIndex">index of the based area, otherwise -1</param>
		/// <param name="baseOffset">The offset of the base</param>
		/// <param name="var">The variable to check</param>
		/// <param name="scope">The scope</param>
		/// <param name="segmentStart">start inside the memory view</param>
		/// <param name="segmentSize">size of the segment inside the memory view</param>
		/// <param name="startAddress">The startaddress, not dependend on the memory view</param>
		/// <param name="dataType">The variable datatype</param>
		/// <param name="dataSize">The size of the datatype</param>
		private static bool IsLocatedInMemoryView (int memViewAreaIndex, ulong areaStart, ulong memViewStart, ulong memViewSize, int baseAreaIndex, ulong baseOffset, IVariable var, IScope scope, out ulong segmentStart, out ulong segmentSize, out ulong startAddress, out ICompiledType4 dataType, out ulong  dataSize) {
			segmentStart = (ulong)long.MaxValue;
			segmentSize = 0;
			dataType = null;
			dataSize = 0;
			startAddress = 0;
			if (var == null || var.DataLocation == null) return false;
			IDataLocation loc = var.DataLocation;
			dataType = var.CompiledType as ICompiledType4;
			if (dataType == null) return false;
			if (scope == null) return false;
			int locAreaIndex;
			if (loc.IsRelativ) {
				locAreaIndex = baseAreaIndex;
				segmentStart = baseOffset + (ulong)loc.Offset;
				dataSize = (ulong)dataType.Size(scope);
				segmentSize = dataSize;
			} else {
				locAreaIndex = loc.Area;
				segmentStart = (ulong)loc.Offset;
				dataSize = (ulong)dataType.Size(scope);
				segmentSize = dataSize;
			}
			startAddress = areaStart + segmentStart;
			return IsLocatedInMemoryView(memViewAreaIndex, memViewStart, memViewSize, locAreaIndex, ref segmentStart, ref segmentSize);
		}
		
		private static string GetSignName(ICompileContext8 comcon, ISignature sign) {
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(sign.LibraryPath)) {
				string lib = comcon.GetLibraryNamespace(sign.LibraryPath);
				sb.Append(lib);
				sb.Append(".");
			}
			sb.Append(sign.OrgName);
			return sb.ToString();
		}

		/// <summary>
		/// Adds all variables
		/// </summary>
		/// <param name="areaIndex">The area index.</param>
		/// <param name="areaStart">The area start.</param>
		/// <param name="memViewStart">The memory view start.</param>
		/// <param name="memViewSize">Size of the memory view.</param>
		/// <param name="comcon">The comcon.</param>
		/// <param name="scope">The scope.</param>
		/// <param name="sign">The sign.</param>
		/// <param name="baseName">Name of the base.</param>
		/// <param name="baseAreaIndex">Index of the base area.</param>
		/// <param name="baseOffset">The base offset.</param>
		private void AddVars (int areaIndex, ulong areaStart, ulong memViewStart, ulong memViewSize, ICompileContext10 comcon, IScope5 scope, ISignature6 sign, string baseName, int baseAreaIndex = -1, ulong baseOffset = 0) {
			foreach (Tuple<ISignature, IVariable> tuple in Utilities.FindAllVarsInclInherited(comcon, sign)) {
				ISignature6 s = (ISignature6)tuple.Item1;
				IVariable var = tuple.Item2;
				if (var.Name.EndsWith("__START__ADDRESS")) continue;
				if (GlobalState.hideHiddenSymbols && APEnvironment.LanguageModelMgr.IsHiddenVariable(s, var, GUIHidingFlags.Debug | GUIHidingFlags.ControlFlowMonitoring | GUIHidingFlags.Overlapping | GUIHidingFlags.CallStackWindow | GUIHidingFlags.MemoryWindow)) continue;
				ulong segmentStart;
				ulong segmentSize;
				ISignature6 newSig;
				ulong startAddress;
				ICompiledType4 dataType;
				ulong dataSize;
				if (!IsLocatedInMemoryView(areaIndex, areaStart, memViewStart, memViewSize, baseAreaIndex, baseOffset, var, scope, out segmentStart, out segmentSize, out startAddress, out dataType, out dataSize)) continue;

				// if this addrssed datatype is a struct, we have to go deeper (recursion)
				if (dataType != null && dataType.Class == TypeClass.USERDEF) {
					IUserdefType userdef = (IUserdefType)dataType;
					if (userdef != null) {
						newSig = comcon.GetSignatureById(userdef.SignatureId) as ISignature6;
						if (newSig != null && (!GlobalState.hideHiddenSymbols || !APEnvironment.LanguageModelMgr.IsHiddenSignature(newSig, GUIHidingFlags.Debug | GUIHidingFlags.ControlFlowMonitoring | GUIHidingFlags.Overlapping | GUIHidingFlags.CallStackWindow | GUIHidingFlags.MemoryWindow))) {
							string newBaseName = baseName + "." + var.OrgName;
							int newBaseAreaIndex = areaIndex;
							ulong newBaseOffset = startAddress - areaStart;
							AddVars(areaIndex, areaStart, memViewStart, memViewSize, comcon, scope, newSig, newBaseName, newBaseAreaIndex, newBaseOffset);
						}
					}
				}
				// if we have an array, we have to add all elements
				else if (dataType != null && dataType.Class == TypeClass.T_ARRAY) {
					IArrayType2 array = (IArrayType2)dataType;
					if (array != null) {
						bool success;
						int numOfElements = array.GetNumOfElements(scope, out success);
						if (success && numOfElements > 0) {
							string newBaseName = baseName + "." + var.OrgName;
							ICompiledType5 arrayBase = array.Base as ICompiledType5;
							if (arrayBase != null) {
								ISignature6 newArraySig = null;
								if (arrayBase.Class == TypeClass.USERDEF) {
									IUserdefType userDefArrayBase = (IUserdefType)arrayBase;
									if (userDefArrayBase != null) {
										newArraySig = comcon.GetSignatureById(userDefArrayBase.SignatureId) as ISignature6;
									}
									if (GlobalState.hideHiddenSymbols && APEnvironment.LanguageModelMgr.IsHiddenSignature(newArraySig, GUIHidingFlags.Debug | GUIHidingFlags.ControlFlowMonitoring | GUIHidingFlags.Overlapping | GUIHidingFlags.CallStackWindow | GUIHidingFlags.MemoryWindow)) {
										newArraySig = null;
									}
								}
								ulong arrayBaseSize = (ulong)arrayBase.Size(scope);
								ulong newBaseOffset = startAddress - areaStart;
								for (int n = 0; n < numOfElements; n++) {
									ulong indexStart = newBaseOffset + (ulong)n * arrayBaseSize;
									ulong indexBaseOffset = indexStart;
									ulong indexSize = arrayBaseSize;
									if (IsLocatedInMemoryView(areaIndex, memViewStart, memViewSize, areaIndex, ref indexStart, ref indexSize)) {
										int[] idx = array.ToDimensionIndexes(n, scope, out success);
										if (success) {
											string indexName = newBaseName + string.Format("[{0}]", string.Join(", ", idx));
											if (newArraySig != null) {
												AddVars(areaIndex, areaStart, memViewStart, memViewSize, comcon, scope, newArraySig, indexName, areaIndex, indexBaseOffset);
											} else {
												TryAddSegment(SegmentType.Data, indexName, indexStart, indexSize, areaStart + indexBaseOffset, arrayBaseSize, arrayBase);
											}
										}
									}
								}
							}
						}
					}
				} else {
					string segmentName = baseName + "." + var.OrgName;
					TryAddSegment(SegmentType.Data, segmentName, segmentStart, segmentSize, startAddress, dataSize, dataType);
				}
			}
		}

		internal void MarkSuspiciousSegment (ulong offset, ulong size)
		{
			if (_segments.ContainsKey (offset)) {
				_segments [offset].IsSuspicious = true;
			} else {
				TryAddSegment (SegmentType.Data, "internal data", offset, size, offset, size, null, true);
			}
		}

		/// <summary>
		/// Tries to add a new segment
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="name">The name.</param>
		/// <param name="segmentStart">Start of the segment inside the memory view.</param>
		/// <param name="segmentSize">Size of the segment inside the memory view.</param>
		/// <param name="startAddress">The real memory address.</param>
		/// <param name="realSize">The real variable size.</param>
		/// <param name="dataType">The variable datatype or null.</param>
		/// <param name="isSuspicious">could this be a suspicious segment.</param>
		private void TryAddSegment (SegmentType type, string name, ulong segmentStart, ulong segmentSize, ulong startAddress, ulong realSize, ICompiledType4 dataType = null, bool isSuspicious = false) {
			if (!_segments.ContainsKey(segmentStart)) {
				SegmentInfo info = new SegmentInfo(type, name, segmentSize, startAddress, realSize, dataType);
				info.IsSuspicious = isSuspicious;
				_segments.Add(segmentStart, info);
			}
		}

		/// <summary>
		/// Scans for segments
		/// </summary>
		/// <param name="memViewArea">Memory view area</param>
		/// <param name="areaStart">Start of the real memory area</param>
		/// <param name="memViewStart">Memory view start index inside the real area</param>
		/// <param name="memViewSize">The size of the memory view</param>
		/// <param name="comcon">The compile context</param>
		public void ScanForSegments(IArea memViewArea, ulong areaStart, ulong memViewStart, ulong memViewSize, ICompileContext10 comcon) {
			foreach (ISignature6 sig in comcon.GetAllSignaturesFlatEx().Cast<ISignature6>()) {
				string signName = GetSignName(comcon, sig);
				if (GlobalState.hideHiddenSymbols && APEnvironment.LanguageModelMgr.IsHiddenSignature(sig, GUIHidingFlags.Debug | GUIHidingFlags.ControlFlowMonitoring | GUIHidingFlags.Overlapping | GUIHidingFlags.CallStackWindow | GUIHidingFlags.MemoryWindow)) continue;
				bool sigIsCompiledLibraryObject = sig.IsCompiledLibraryObject;
				if (!GlobalState.hideHiddenSymbols || !sigIsCompiledLibraryObject) {
					ICompiledPOU cpou = comcon.GetCompiledPOUById(sig.Id);
					ulong segmentStart;
					ulong segmentSize;
					if (IsLocatedInMemoryView(memViewArea.Index, memViewStart, memViewSize, cpou, out segmentStart, out segmentSize)) {
						ulong segmentStartAddress = areaStart + (ulong)cpou.CompiledCode.Location.Offset;
						ulong realSize = (ulong)cpou.CompiledCode.CodeSize;
						TryAddSegment(SegmentType.Code, signName, segmentStart, segmentSize, segmentStartAddress, realSize);
					}
				}
				IScope5 scope = comcon.CreateIScope(sig.Id) as IScope5;
				if (scope != null) {
					AddVars(memViewArea.Index, areaStart, memViewStart, memViewSize, comcon, scope, sig, sig.OrgName);
				}
			}
		}

		public LocationMetaData(IArea memViewArea, ulong areaStart, ulong memViewStart, ulong memViewSize, ICompileContext10 comcon) {
			_addressFormat = Utilities.GetAddressFormat(comcon.PointerSize);
			ScanForSegments(memViewArea, areaStart, memViewStart, memViewSize, comcon);
		}

		/// <summary>
		/// Gets the <see cref="SegmentInfo"/> at the specified offset, or null
		/// </summary>
		public SegmentInfo this[ulong offset] {
			get {
				if (_segments.ContainsKey(offset)) {
					return _segments[offset];
				}
				return null;
			}
		}

		internal SegmentInfo GetSegmentAt (uint offsetInView, ulong viewOffset)
		{
			ulong byteOffset;
			SegmentInfo info;
			ulong start, end;

			byteOffset = viewOffset + offsetInView;
			
			foreach (KeyValuePair<ulong, SegmentInfo> kvp in _segments) {
				start = kvp.Key;
				info = kvp.Value;

				end = start + info.SegmentSize - 1;

				if (start <= byteOffset && end >= byteOffset) {
					return info;
				}
			}
			return null;
		}
	}
}
